using System;
using IxleNor.Core.Controls;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Type package: 2 bits per control from index 0 up.
/// </summary>
public sealed class PkgType
{
    /// <summary>Knob behaviour word, index 0 in the low bits. <see cref="SetKnobBehavior"/> sets the pair, 00 is the screen's built in default.</summary>
    public uint KnobType { get; set; }

    /// <summary>Button behaviour word, index 0 in the low bits like <see cref="KnobType"/>, set by <see cref="SetButtonBehavior"/>.</summary>
    public uint BtnType { get; set; }

    /// <summary>Per-control 16 bit movement step.</summary>
    public ushort[] ParameterSteps { get; } = new ushort[12];

    /// <summary>Sets the 2 bit knob behaviour at <paramref name="index"/>.</summary>
    public void SetKnobBehavior(int index, ControlBehaviorType behavior)
    {
        // Indexes 0..11 give shifts 0..22, so the pairs never leave the word.
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, 12);
        // Pan becomes 01, Discrete 10 and DiscreteWrapping 11. Every other behaviour clears to 00,
        // the built in default.
        uint value = behavior == ControlBehaviorType.Pan
            ? 1u
            : behavior == ControlBehaviorType.Discrete
                ? 2u
                : behavior is ControlBehaviorType.DiscreteWrapping ? 3u : 0u;
        int shift = index * 2;
        // The old pair is masked off before the new value is ORed in, so a second call overwrites
        // instead of merging bits.
        KnobType = (KnobType & ~(3u << shift)) | (value << shift);
    }

    /// <summary>
    /// Toggle becomes 01, and Momentary and Latched both become 10. Anything else writes 00. The
    /// same pair clearing as for knobs applies.
    /// </summary>
    public void SetButtonBehavior(int index, ControlBehaviorType behavior)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, 12);
        uint value = behavior switch
        {
            ControlBehaviorType.Toggle => 1u,
            ControlBehaviorType.Momentary or ControlBehaviorType.Latched => 2u,
            _ => 0u
        };
        int shift = index * 2;
        BtnType = (BtnType & ~(3u << shift)) | (value << shift);
    }

    /// <summary>Serialises the two behaviour words and the twelve steps into the 32 byte block.</summary>
    public byte[] ToBytes()
    {
        // Layout: the knob word at 0, the button word at 4, then twelve steps from offset 8
        // through 31.
        var buf = new byte[GarrotiaFrame.PayloadSize];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(buf, KnobType);
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(buf.AsSpan(4), BtnType);
        for (int i = 0; i < ParameterSteps.Length; i++)
        {
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(buf.AsSpan(8 + i * 2), ParameterSteps[i]);
        }
        return buf;
    }
}
