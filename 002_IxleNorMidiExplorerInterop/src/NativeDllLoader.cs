using System.Reflection;
using System.Runtime.InteropServices;

namespace IxleNor.MidiExplorer.Interop;

/// <summary>
/// Static constructor runs exactly once.
/// Steers the .NET DLL resolver at Homebrew's librtmidi (the .NET runtime ignores
/// DYLD_FALLBACK_LIBRARY_PATH, so the DllImport default lookup fails).
/// </summary>
public static class NativeDllLoader
{
    /// <summary>
    /// Registration happens here, so the resolver exists only after this type has been touched,
    /// before the first call into RtMidiNative.
    /// </summary>
    static NativeDllLoader()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return;

        NativeLibrary.SetDllImportResolver(typeof(RtMidiNative).Assembly, (name, asm, path) =>
        {
            // Returning zero for any other name hands that lookup back to the runtime's default
            // search.
            if (name != "rtmidi") return IntPtr.Zero;

            string[] candidates =
            [
                "/opt/homebrew/lib/librtmidi.dylib",
                "/opt/homebrew/lib/librtmidi.7.dylib",
                "/opt/homebrew/Cellar/rtmidi/6.0.0/lib/librtmidi.7.dylib",
                "/usr/local/lib/librtmidi.dylib",
                "/usr/local/lib/librtmidi.7.dylib"
            ];
            // Order matters: the first file that exists and loads wins.
            foreach (var candidate in candidates)
            {
                if (File.Exists(candidate) && NativeLibrary.TryLoad(candidate, out nint handle))
                    return handle;
            }

            // Fall back to default search — typically fails on macOS but harmless.
            return IntPtr.Zero;
        });
    }
}
