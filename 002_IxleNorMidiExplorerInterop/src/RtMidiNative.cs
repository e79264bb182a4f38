using System.Runtime.InteropServices;

namespace IxleNor.MidiExplorer.Interop;

/// <summary>
/// P/Invoke bindings for librtmidi 6.0 pure C API.
/// Original Homebrew source: /opt/homebrew/Cellar/rtmidi/6.0.0/include/rtmidi_c.h
/// </summary>
public static class RtMidiNative
{
    private const string DllName = "rtmidi";

    static RtMidiNative()
    {
    }

    // ─── Library ─────────────────────────────────────────────────────

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr rtmidi_get_version();

    // ─── Input device ────────────────────────────────────────────────

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr rtmidi_in_create_default();
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void   rtmidi_open_port(IntPtr device, uint portNumber, string portName);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void   rtmidi_close_port(IntPtr device);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void   rtmidi_open_virtual_port(IntPtr device, string portName);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern uint   rtmidi_get_port_count(IntPtr device);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void   rtmidi_get_port_name(
        IntPtr device,
        uint portNumber,
        [MarshalAs(UnmanagedType.LPArray)] byte[] bufOut,
        ref int bufLen);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern RtMidiApi rtmidi_in_get_current_api(IntPtr device);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern RtMidiApi rtmidi_out_get_current_api(IntPtr device);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern int        rtmidi_get_compiled_api(RtMidiApi[]? apis, uint apisSize);

    // ─── Input callback ──────────────────────────────────────────────
    // void (*RtMidiCallback)(double timeStamp, const unsigned char *message,
    //                        size_t messageSize, void *userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void rtmidi_in_set_callback(IntPtr device, RtMidiCallback callback, IntPtr userData);
    /// <summary>
    /// Each true flag makes the library drop that message type before it reaches the callback.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void rtmidi_in_ignore_types(IntPtr device, bool ignoreSysex, bool ignoreTiming, bool ignoreSense);

    // ─── Output device ───────────────────────────────────────────────

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr rtmidi_out_create_default();
    /// <summary>
    /// SizeParamIndex 2 names length as the array size for marshalling; length should equal
    /// message.Length.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern int    rtmidi_out_send_message(IntPtr device, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] message, nuint length);

    // ─── Cleanup ─────────────────────────────────────────────────────

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void rtmidi_in_free(IntPtr device);
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void rtmidi_out_free(IntPtr device);
    /// <summary>
    /// Cancel the callback before rtmidi_in_free.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)] public static extern void rtmidi_in_cancel_callback(IntPtr device);

    // ─── Error struct (first fields of RtMidiWrapper, mapped in C#) ──
    // Field values align with C code:
    //   ptr = RtMidiIn* (the underlying RtMidiIn pointer in the C++ wrapper)
    //   data = user data
    //   ok = bool
    //   msg = char* (error message)
    private struct RtMidiWrapper
    {
        /// <summary>
        /// Field order and sizes must match the start of the native wrapper struct, because the Ok
        /// and Msg offsets come from this layout.
        /// </summary>
        public IntPtr Ptr;
        public IntPtr Data;
        /// <summary>
        /// I1 keeps Ok one byte wide, matching a C bool; the default four-byte bool marshalling
        /// would misread it and shift Msg.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool Ok;
        public IntPtr Msg;
    }

    /// <summary>Sets the <c>ok</c> flag on a device handle.</summary>
    public static void ClearError(IntPtr device)
    {
        if (device == IntPtr.Zero) return;
        // Writes 1 into the ok byte in place, at the offset computed from the mapped struct
        // layout, so the next TryGetError reports no error until the library clears it again.
        Marshal.WriteByte(device, (int)Marshal.OffsetOf<RtMidiWrapper>(nameof(RtMidiWrapper.Ok)), 1);
    }

    /// <summary>
    /// Reads the error message via P/Invoke <c>PtrToStringAnsi</c>.
    /// </summary>
    public static bool TryGetError(IntPtr device, out string message)
    {
        // A zero handle counts as an error, so a failed create is reported through the same path
        // as a device error.
        if (device == IntPtr.Zero)
        {
            message = "RtMidi returned no handle";
            return true;
        }
        var w = Marshal.PtrToStructure<RtMidiWrapper>(device);
        if (w.Ok) { message = ""; return false; }
        // A null message pointer still yields true, with a fallback text.
        message = Marshal.PtrToStringAnsi(w.Msg) ?? "unspecified RtMidi error";
        return true;
    }

    /// <summary>Returns the library version string, or "Unknown".</summary>
    public static string GetLibraryVersion()
    {
        // The catch also covers a failed library load, so the version is "Unknown" when librtmidi
        // cannot be found.
        try { return Marshal.PtrToStringAnsi(rtmidi_get_version()) ?? "Unknown"; }
        catch { return "Unknown"; }
    }

    /// <summary>
    /// Reads a port name via the buffer-filling API. librtmidi writes the name into
    /// the supplied buffer and reports the written length.
    /// </summary>
    public static string GetPortName(IntPtr device, uint portIndex)
    {
        const int BufSize = 256;
        var buf = new byte[BufSize];
        // Passed in as the buffer capacity; the value written back is not used, the length comes
        // from the first zero byte.
        int written = BufSize;
        rtmidi_get_port_name(device, portIndex, buf, ref written);
        // With no zero byte, all 256 bytes are decoded, so a name that fills the buffer comes back
        // without truncation marks.
        int end = Array.IndexOf(buf, (byte)0);
        return System.Text.Encoding.UTF8.GetString(buf, 0, end < 0 ? buf.Length : end);
    }

    // ─── Enums ───────────────────────────────────────────────────────

    public enum RtMidiApi
    {
        Unspecified   = 0,
        MacOsxCore    = 1,
        LinuxAlsa     = 2,
        UnixJack      = 3,
        WindowsMm     = 4,
        WindowsKs     = 5,
        /// <summary>
        /// The value 6 has no member here; casting it from the library yields an unnamed enum
        /// value.
        /// </summary>
        Dummy         = 7,
    }

    /// <summary>
    /// A delegate passed to rtmidi_in_set_callback must stay referenced from managed code for as
    /// long as it is registered, or the collector may free it while native code still calls it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RtMidiCallback(double timeStamp, IntPtr message, nuint messageSize, IntPtr userData);
}
