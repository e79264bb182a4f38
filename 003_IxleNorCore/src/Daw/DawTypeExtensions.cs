namespace IxleNor.Core.Daw;

/// <summary>One <see cref="DawType"/>, every place that needs its name for people.</summary>
public static class DawTypeExtensions
{
    /// <summary>The name a user reads — <c>connected to …</c> lines, doctor's report.</summary>
    public static string ProductName(this DawType daw) => daw switch
    {
        DawType.AbletonLive => "Ableton Live",
        DawType.Cubase => "Cubase",
        DawType.LogicPro => "Logic Pro",
        DawType.Bitwig => "Bitwig Studio",
        _ => "Unknown DAW",
    };
}
