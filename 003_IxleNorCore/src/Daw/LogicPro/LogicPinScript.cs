using System.Text.RegularExpressions;

namespace IxleNor.Core.Daw.LogicPro;

/// <summary>
/// Renders one Lua OSC service script from a template.
/// </summary>
public sealed partial record LogicPinScript(string Model, string ServiceName, string Root)
{
    public static IReadOnlyList<LogicPinScript> All { get; } =
    [
        new("Tallavik Lock 1", "Lock 1", "/TallavikLock1"),
        new("Tallavik Lock 2", "Lock 2", "/TallavikLock2"),
        new("Tallavik Lock 3", "Lock 3", "/TallavikLock3"),
    ];

    /// <summary>OSC address root without the leading slash</summary>
    public string AddressHead => Root.TrimStart('/');

    /// <summary>
    /// Replaces the Lua header values. Each header line must appear once in the
    /// template.
    /// </summary>
    public string Render(string template) =>
        ReplaceOnce(ReplaceOnce(ReplaceOnce(
            template, RootLine(), Root), ModelLine(), Model), PatternLine(), ServiceName);

    private static string ReplaceOnce(string script, Regex line, string value)
    {
        MatchCollection matches = line.Matches(script);
        // Zero or several matches throw rather than render, since replacing only the first of
        // several would leave the others stale.
        if(matches.Count != 1)
        {
            throw new InvalidOperationException(
                $"The pin script template declares '{line}' {matches.Count} times; expected once");
        }

        Group group = matches[0].Groups["value"];
        // Splices the new text over the captured value only, so the key, quotes and trailing comma
        // stay as written; the value is inserted verbatim, without escaping quotes.
        return script[..group.Index] + value + script[(group.Index + group.Length)..];
    }

    /// <summary>
    /// Multiline makes ^ and $ match at each line, so a header is found anywhere in the template.
    /// </summary>
    [GeneratedRegex("^local ROOT\\s*=\\s*\"(?<value>[^\"]*)\"\\s*$", RegexOptions.Multiline)]
    private static partial Regex RootLine();

    /// <summary>
    /// Model and OSC_pattern lines must end with a comma, unlike the ROOT line.
    /// </summary>
    [GeneratedRegex("^\\s*model\\s*=\\s*\"(?<value>[^\"]*)\",\\s*$", RegexOptions.Multiline)]
    private static partial Regex ModelLine();

    [GeneratedRegex("^\\s*OSC_pattern\\s*=\\s*\"(?<value>[^\"]*)\",\\s*$", RegexOptions.Multiline)]
    private static partial Regex PatternLine();
}
