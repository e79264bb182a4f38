/*
 * parses a whitespace-separated template of two-digit hex bytes and case-insensitive placeholders
 * into tokens, then fills the placeholders at build time. Parse appends every problem to the
 * caller's errors list and returns null if this call added any; a valid template is one F0 ... F7
 * message with no literal byte of 80 or above between them. Build keeps literals as they are and
 * replaces each placeholder with its field masked to 7 bits.
 */
using System.Globalization;
using IxleNor.Core.Controls;

namespace IxleNor.Core.Controllers.Definitions;

public sealed record SysExTemplate(IReadOnlyList<TemplateToken> Tokens) : OutputTarget
{
    private static readonly Dictionary<string, TemplateField> Placeholders =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["{value}"] = TemplateField.Value,
            ["{r}"] = TemplateField.R,
            ["{g}"] = TemplateField.G,
            ["{b}"] = TemplateField.B,
            ["{address}"] = TemplateField.Address,
            ["{number}"] = TemplateField.Number,
        };

    /// Some field appears in it.
    public bool Uses(TemplateField field) => Tokens.Any(token => token.Field == field);

    /// <summary>
    /// masking keeps filled bytes in the data range: a value of 200 (0xC8) becomes 0x48.
    /// </summary>
    public override byte[] Build(OutputFields fields) => Tokens
        .Select(token => token.Field is { } field ? (byte)(ValueOf(field, fields) & 0x7F) : token.Literal)
        .ToArray();

    private static byte ValueOf(TemplateField field, OutputFields fields) => field switch
    {
        TemplateField.Value => fields.Value,
        TemplateField.R => fields.R,
        TemplateField.G => fields.G,
        TemplateField.B => fields.B,
        TemplateField.Address => fields.Address,
        _ => fields.Number,
    };

    public static SysExTemplate? Parse(string text, string path, List<string> errors)
    {
        string[] lexemes = (text ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // errors may already hold entries from other checks, so failure is judged by growth past
        // this count rather than by emptiness.
        int before = errors.Count;
        var tokens = new List<TemplateToken>(lexemes.Length);
        foreach (string lexeme in lexemes)
        {
            if (Placeholders.TryGetValue(lexeme, out TemplateField field))
            {
                tokens.Add(new TemplateToken(0, field));
            }
            else if (lexeme.Length == 2
                && byte.TryParse(lexeme, NumberStyles.HexNumber, null, out byte hex))
            {
                tokens.Add(new TemplateToken(hex));
            }
            else
            {
                errors.Add(
                    $"{path} '{lexeme}' is neither a hex byte nor one of {string.Join(" ", Placeholders.Keys)}.");
            }
        }
        if (errors.Count > before)
        {
            return null;
        }
        // placeholder tokens carry literal 0 plus a field, so they never equal F0 or F7 here;
        // "{value} 00 F7" fails this check.
        if (tokens.Count < 3 || tokens[0] != new TemplateToken(0xF0) || tokens[^1] != new TemplateToken(0xF7))
        {
            errors.Add(path + " must be one SysEx message, starting F0 and ending F7.");
        }
        else if (tokens.Skip(1).SkipLast(1).Any(token => token.Field is null && token.Literal >= 0x80))
        {
            errors.Add(path + " has a byte of 80 or above inside the message.");
        }
        return errors.Count > before ? null : new SysExTemplate(tokens);
    }
}
