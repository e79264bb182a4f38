namespace IxleNor.Core.Devices;

/// <summary>
///     Contains the values (brightness) for the LEDs at the given indexes.
/// </summary>
/// <param name="values">
///     The LED values in an index relation.
/// </param>
public class LedStates(byte[] values)
{
    /// <summary>
    /// The array is kept without copying, so writes through these properties show up in the
    /// caller's array and in Values.
    /// </summary>
    private readonly byte[] _values = values;

    /// <summary>
    ///     Initializes a new instance of the <see cref="LedStates" /> class.
    /// </summary>
    public LedStates() : this([0x0, 0x0, 0x0])
    {
    }

    /// <summary>
    ///     Gets or sets the undo LED value.
    /// </summary>
    public byte Undo
    {
        // Index 0 is undo, 1 is redo and 2 is bypass. A caller-given array shorter than three
        // throws on access.
        get => _values[0];
        set => _values[0] = value;
    }

    /// <summary>
    ///     Gets or sets the redo LED value.
    /// </summary>
    public byte Redo
    {
        get => _values[1];
        set => _values[1] = value;
    }

    /// <summary>
    ///     Gets or sets the bypass LED value.
    /// </summary>
    public byte Bypass
    {
        get => _values[2];
        set => _values[2] = value;
    }

    /// <summary>
    ///     Gets the array of LED values.
    /// </summary>
    public byte[] Values => _values;
}
