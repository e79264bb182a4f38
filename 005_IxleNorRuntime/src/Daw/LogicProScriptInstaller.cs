using IxleNor.Core.Daw.LogicPro;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// The Logic Pro control surfaces this app ships, one per pin script.
/// </summary>
public static class LogicProScriptInstaller {
    public static IReadOnlyList<string> SurfaceModels { get; } = LogicPinScript.All.Select(script => script.Model).ToList();
}
