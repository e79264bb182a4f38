namespace IxleNor.Core.Profiles;

/// <summary>
/// Names IxleNor reserves for itself. Profiles with one of these names are
/// recognised by the name alone - the AI/Generated badges key on it - so no
/// other profile may impersonate one by taking it.
/// </summary>
public static class ProfileNames
{
    /// <summary>
    /// The name the shown AI profile takes. Pinned any time an AI profile is
    /// shown it as the starting point, or when the user saves one into the
    /// library; it is the one thing that marks a profile as AI generated.
    /// </summary>
    public const string Ai = "AI Profile";

    /// <summary>
    /// The name the generator's own last default takes.
    /// </summary>
    public const string Generated = "Default";

    /// <summary>
    /// Trims and ignores case, so " ai profile " counts as reserved. The name must not be null.
    /// </summary>
    public static bool IsReserved(string name)
    {
        return string.Equals(name.Trim(), Ai, StringComparison.OrdinalIgnoreCase)
            || string.Equals(name.Trim(), Generated, StringComparison.OrdinalIgnoreCase);
    }
}
