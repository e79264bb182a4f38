namespace IxleNor.Core.Devices;

/// <summary>
/// Carries the left and right state selectors <see cref="InfoSelector"/> for the switches.
/// </summary>
public class InfoSelectorStates
{
    /// <summary>
    /// Both sides start at Top with the parameterless constructor.
    /// </summary>
    private InfoSelector _leftState;
    private InfoSelector _rightState;

    /// <summary>
    /// Initializes a new instance of the <see cref="InfoSelectorStates"/> class with default values.
    /// </summary>
    public InfoSelectorStates()
    {
        _leftState = InfoSelector.Top;
        _rightState = InfoSelector.Top;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InfoSelectorStates"/> class with specified values.
    /// </summary>
    /// <param name="left">The left state.</param>
    /// <param name="right">The right state.</param>
    public InfoSelectorStates(InfoSelector left, InfoSelector right)
    {
        _leftState = left;
        _rightState = right;
    }

    /// <summary>
    /// Gets or sets the left state.
    /// </summary>
    public InfoSelector LeftState
    {
        get => _leftState;
        set => _leftState = value;
    }

    /// <summary>
    /// Gets or sets the right state.
    /// </summary>
    public InfoSelector RightState
    {
        get => _rightState;
        set => _rightState = value;
    }

    /// <summary>
    /// Converts the state to a ushort value.
    /// </summary>
    /// <returns>The ushort representation of the state.</returns>
    public ushort ToUShort()
    {
        // Each side uses two bits: left in bits 0-1 and right in bits 2-3.
        ushort value = 0;
        // Top sets the lower bit of the pair and Bottom the upper one. Any other selector leaves
        // the pair zero.
        if (_leftState == InfoSelector.Top)
        {
            value = (ushort)(value | 0b0000_0001);
        }
        else if (_leftState == InfoSelector.Bottom)
        {
            value = (ushort)(value | 0b0000_0010);
        }

        // For example, left Top with right Bottom gives 0b1001 = 9.
        if (_rightState == InfoSelector.Top)
        {
            value = (ushort)(value | 0b0000_0100);
        }
        else if (_rightState == InfoSelector.Bottom)
        {
            value = (ushort)(value | 0b0000_1000);
        }

        return value;
    }
}
