namespace IxleNor.Core.Devices;

/// <summary>The two PWM duty values one indicator LED is driven with.</summary>
public readonly record struct LedStrength(byte Dimmed, byte Lit)
{
    /// <summary>The strength one LED's request carries.</summary>
    public static LedStrength For(LedIntensity intensity) => intensity switch
    {
        LedIntensity.Low => new LedStrength(4, 12),
        LedIntensity.High => new LedStrength(15, 200),
        _ => new LedStrength(7, 50)
    };
}
