using System;
using System.Buffers.Binary;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Events response.
/// </summary>
public sealed class PkgEvents
{
    /// <summary>Touch event, valid when set.</summary>
    private const int TouchBit = 30;

    /// <summary>Param Tap, otherwise a Button Press.</summary>
    private const int ParamTapBit = 28;

    /// <summary>
    /// Which parameters and switches changed.
    /// </summary>
    public uint Mask { get; private init; }

    /// <summary>
    /// Switch and navigation state.
    /// </summary>
    public uint Status { get; private init; }

    /// <summary>The twelve parameter values in wire order.</summary>
    public ushort[] Param { get; private init; } = new ushort[12];

    /// <summary>Reads an Events payload.</summary>
    /// <exception cref="ArgumentException"><paramref name="bytes"/> is not the 32 byte block.</exception>
    public static PkgEvents FromBytes(ReadOnlySpan<byte> bytes)
    {
        // Bytes 0..3 hold the mask and 4..7 the status. The twelve 16 bit parameters fill bytes
        // 8..31.
        if (bytes.Length < GarrotiaFrame.PayloadSize)
            throw new ArgumentException($"Events payload must be {GarrotiaFrame.PayloadSize} bytes.", nameof(bytes));

        var param = new ushort[12];
        for (int i = 0; i < param.Length; i++)
            param[i] = BinaryPrimitives.ReadUInt16LittleEndian(bytes[(8 + i * 2)..]);

        return new PkgEvents
        {
            Mask = BinaryPrimitives.ReadUInt32LittleEndian(bytes),
            Status = BinaryPrimitives.ReadUInt32LittleEndian(bytes[4..]),
            Param = param,
        };
    }

    /// <summary>
    /// Indexes of the parameters whose bit (16 through 27) is set, 0 through 11.
    /// </summary>
    public System.Collections.Generic.List<int> GetChangedParams()
    {
        var result = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 12; i++)
        {
            // Parameter change bits start at 16, so knob 0 is bit 16 and knob 11 is bit 27.
            if ((Mask & (1u << (16 + i))) != 0)
                result.Add(i);
        }
        return result;
    }

    /// <summary>Indexes of the switches whose bit is set, 0 through 15, and 16 for the top bit.</summary>
    public System.Collections.Generic.List<int> GetChangedSwitches()
    {
        var result = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 16; i++)
        {
            if ((Mask & (1u << i)) != 0)
                result.Add(i);
        }
        // Bit 31 is reported as switch 16, matching SwitchBit when reading Status.
        if ((Mask & 0x80000000u) != 0)
            result.Add(16);
        return result;
    }

    /// <summary>Returns the raw value of one parameter, index 0 through 11.</summary>
    public ushort GetParamValue(int index) => Param[index];

    /// <summary>True while a switch is held; switch 16 reads the top bit of <see cref="Status"/>.</summary>
    public bool IsSwitchDown(int sw) => (Status & (1 << SwitchBit(sw))) != 0;

    /// <summary>True when the event was a touch rather than a button.</summary>
    public bool IsTouchEvent() => (Mask & (1u << TouchBit)) != 0;

    /// <summary>True when a Param Tap rather than a Button Press.</summary>
    public bool IsParamTap() => (Mask & (1u << ParamTapBit)) != 0;

    /// <summary>
    /// Every soft button down right now, index 0 through 11, read from bits 16 through 27
    /// of <see cref="Status"/>.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<bool> GetSoftButtonStates()
    {
        var states = new bool[12];
        // Soft button i is read from Status bit 16+i, the same bits that mark parameter changes in
        // Mask.
        for (int i = 0; i < states.Length; i++)
            states[i] = (Status & (1 << (16 + i))) != 0;
        return states;
    }

    /// <summary>Which page navigation the event was, read from the swipe bits 28 through 30 of
    /// <see cref="Status"/>, one bit each for left, down and right; no bit or several read as None.</summary>
    public Navigation GetNavigation() => ((Status >> 28) & 0x7) switch
    {
        1 => Navigation.Left,
        2 => Navigation.Down,
        4 => Navigation.Right,
        _ => Navigation.None,
    };

    /// <summary>Maps a switch index onto its bit in <see cref="Status"/>.</summary>
    private static int SwitchBit(int sw) => sw switch
    {
        16 => 31,
        _ => sw,
    };
}
