using System.Runtime.InteropServices;
using IxleNor.Core.Daw;

namespace IxleNor.Core.Platform;

/// <summary>
/// What the current OS can actually load: Audio Units and Logic Pro only
/// on macOS.
/// </summary>
public static class PlatformCapabilities
{
    public static bool SupportsAudioUnits => IsMacOS;

    public static IReadOnlyList<DawType> SupportedDaws => Daws;

    public static bool IsSupported(this DawType daw) => Array.IndexOf(Daws, daw) >= 0;

    /// <summary>
    /// Read once at type load; the OS does not change while the process runs.
    /// </summary>
    private static readonly bool IsMacOS = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

    private static readonly DawType[] Daws = IsMacOS
        ? [DawType.AbletonLive, DawType.Cubase, DawType.LogicPro, DawType.Bitwig]
        : [DawType.AbletonLive, DawType.Cubase, DawType.Bitwig];
}
