// ReSharper disable InconsistentNaming

namespace IxleNor.Core.Devices;

/// <summary>
///     Represents an event package indicating changes in the state of the device.
/// </summary>
public class PkgEvents
{
    /// <summary>
    ///     Gets or sets the event status flags.
    /// </summary>
    public uint Event { get; set; }

    /// <summary>
    ///     Gets or sets the state status flags.
    /// </summary>
    public uint Status { get; set; }

    /// <summary>
    ///     Gets or sets the array of knob values.
    /// </summary>
    public ushort[] Knob { get; set; } = new ushort[12];

    /// <summary>
    ///     Initializes a new instance of the <see cref="PkgEvents" /> class from a byte array.
    /// </summary>
    /// <param name="bytes">The byte array to parse.</param>
    /// <returns>
    ///     A new instance of the <see cref="PkgEvents" /> class
    /// </returns>
    /// <exception cref="ArgumentException">Thrown when the byte array is not of the expected length.</exception>
    public static PkgEvents FromBytes(byte[] bytes)
    {
        // Exactly 32 bytes are required. The layout is 4 bytes of events, 4 of status and 12 knobs
        // of 2 bytes each.
        if (bytes.Length != 32)
        {
            throw new ArgumentException($"Byte array must be {32} bytes long.");
        }

        // BinaryReader reads little-endian, so the packet's fields are taken as little-endian.
        using var memoryStream = new MemoryStream(bytes);
        using var binaryReader = new BinaryReader(memoryStream);
        var obj = new PkgEvents
        {
            Event = binaryReader.ReadUInt32(),
            Status = binaryReader.ReadUInt32()
        };
        // The knobs follow the two flag words at offset 8, in index order 0..11.
        for (var i = 0; i < obj.Knob.Length; i++)
        {
            obj.Knob[i] = binaryReader.ReadUInt16();
        }

        return obj;
    }

    /// <summary>
    ///     Gets a list of knob indices that are present in the event status flags.
    /// </summary>
    /// <returns>
    ///     A list of knob indices that are present in the event status flags.
    /// </returns>
    public List<int> GetKnobsInEvent()
    {
        var knobs = new List<int>();

        // Knob event bits are 16..29. The loop checks 14 bits, so indices 12 and 13 can be
        // returned although Knob holds only 12 values.
        for (var i = 0; i < 14; i++)
        {
            if ((Event & (1ul << (i + 16))) != 0)
            {
                knobs.Add(i);
            }
        }

        return knobs;
    }

    /// <summary>
    ///     Gets a list of switch indices that are present in the event status flags.
    /// </summary>
    /// <returns>
    ///     A list of switch indices that are present in the event status flags.
    /// </returns>
    public List<int> GetSwitchesInEvent()
    {
        var switches = new List<int>();

        // Switch events are bits 0..15, and bit 31 is reported as switch index 31.
        for (var i = 0; i < 16; i++)
        {
            if ((Event & (1ul << i)) != 0)
            {
                switches.Add(i);
            }
        }

        // Bit 31 is outside the 0..15 loop, so it is added here as its own entry.
        if ((Event & 0b1000_0000_0000_0000_0000_0000_0000_0000) != 0)
        {
            switches.Add(31);
        }

        return switches;
    }

    /// <summary>
    ///     Checks if the specified state is toggled in the event status flags.
    /// </summary>
    /// <param name="idx">The index of the state to check.</param>
    /// <returns>
    ///     <c>true</c> if the specified state is toggled; otherwise, <c>false</c>.
    /// </returns>
    public bool IsStateToggled(int idx)
    {
        // idx is masked to 0..31 by the shift; bit 31 gives a negative int mask but still tests
        // correctly.
        return (Status & (1 << idx)) != 0;
    }

    /// <summary>
    ///     Checks if a touch event is present
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the touch event is present in the event status flags; otherwise, <c>false</c>.
    /// </returns>
    public bool GetTouchInEvent()
    {
        // Bit 30 marks touch. It lies between the knob bits and the bit-31 switch.
        return (Event & (1 << 30)) != 0;
    }

    /// <summary>
    ///     Gets the states of the soft buttons.
    /// </summary>
    /// <returns>
    ///     A list of boolean values representing the states of the soft buttons.
    /// </returns>
    public List<bool> GetSoftButtonStates()
    {
        var buttons = new List<bool>();
        // Soft-button states are status bits 16..27, one per index 0..11.
        for (var i = 0; i < 12; i++)
        {
            var state = (Status & (1ul << (i + 16))) != 0;
            buttons.Add(state);
        }

        return buttons;
    }

    /// <summary>
    ///     Gets the value of the knob state at the specified index.
    /// </summary>
    /// <param name="knobIndex">The index of the knob to retrieve. Must be between 0 and 11, inclusive.</param>
    /// <returns>
    ///     The value of the knob state, represented as a ushort.
    /// </returns>
    public ushort GetKnobValue(int knobIndex)
    {
        // Out-of-range indices throw IndexOutOfRangeException from the array.
        return Knob[knobIndex];
    }

    /// <summary>
    /// Gets the navigation state of the device from the top bits of the state status flags.
    /// </summary>
    /// <returns>
    /// The navigation state.
    /// </returns>
    public Navigation GetNavigation()
    {
        // Navigation is the 3-bit field at status bits 28..30. For example, status 0x3000_0000
        // gives 3.
        return (Navigation)((Status >> 28) & 0b0000_0111);
    }
}
