using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace IxleNor.Core.Plugins.Omnisphere;

/// <summary>
/// Classifies an Omnisphere Multi and stamps it with the marker that
/// identifies a file this app wrote.
/// </summary>
public static class OmnisphereMulti
{
    /// <summary>The marker this app writes into a Multi it installs.</summary>
    public const string AppMarker = "Tallavik-version";

    /// <summary>
    /// The marker Spectrasonics' own tools stamp. A file that carries it was
    /// already written by a tool, so it is counted the same way as one that
    /// carries <see cref="AppMarker"/>.
    /// </summary>
    public const string NodeMarker = "N.O.D.E.-version";

    private const string MidiLearnSection = "MIDIlearn2";
    private const string LearnElement = "ML";

    /// <summary>
    /// The factory <c>MIDIlearn2</c> learns, each in the canonical form
    /// <see cref="Canonical"/> produces.
    /// </summary>
    private static readonly string[] FactoryLearnTable =
    [
        "ID=10,Ch=0,Kind=176,PID=pPan0",
        "ID=10,Ch=1,Kind=176,PID=pPan1",
        "ID=10,Ch=2,Kind=176,PID=pPan2",
        "ID=10,Ch=3,Kind=176,PID=pPan3",
        "ID=10,Ch=4,Kind=176,PID=pPan4",
        "ID=10,Ch=5,Kind=176,PID=pPan5",
        "ID=10,Ch=6,Kind=176,PID=pPan6",
        "ID=10,Ch=7,Kind=176,PID=pPan7",
        "ID=0,Ch=-1,Kind=16,PID=pLevel0",
        "ID=7,Ch=0,Kind=176,PID=pLevel0",
        "ID=1,Ch=-1,Kind=16,PID=pLevel1",
        "ID=7,Ch=1,Kind=176,PID=pLevel1",
        "ID=2,Ch=-1,Kind=16,PID=pLevel2",
        "ID=7,Ch=2,Kind=176,PID=pLevel2",
        "ID=3,Ch=-1,Kind=16,PID=pLevel3",
        "ID=7,Ch=3,Kind=176,PID=pLevel3",
        "ID=4,Ch=-1,Kind=16,PID=pLevel4",
        "ID=7,Ch=4,Kind=176,PID=pLevel4",
        "ID=5,Ch=-1,Kind=16,PID=pLevel5",
        "ID=7,Ch=5,Kind=176,PID=pLevel5",
        "ID=6,Ch=-1,Kind=16,PID=pLevel6",
        "ID=7,Ch=6,Kind=176,PID=pLevel6",
        "ID=7,Ch=-1,Kind=16,PID=pLevel7",
        "ID=7,Ch=7,Kind=176,PID=pLevel7",
    ];

    /// <summary>
    /// The attributes a canonical learn starts with, in this order; any other
    /// attributes follow, sorted by name.
    /// </summary>
    private static readonly string[] MeaningfulAttributes = ["ID", "Ch", "Kind", "PID"];

    /// <summary>
    /// Sorted once so IsFactoryDefault can compare against the file's learns in any order.
    /// </summary>
    private static readonly string[] SortedFactoryLearnTable =
        [.. FactoryLearnTable.Order(StringComparer.Ordinal)];

    /// <summary>
    /// The checks run in order: an unreadable file comes first, then any marker, then the factory
    /// learns. A factory file that carries a marker still counts as written by this app.
    /// </summary>
    public static PluginSetupState Classify(string xml) =>
        Parse(xml) is not { } doc
            ? PluginSetupState.Unreadable
            : StampedVersion(doc) is not null
                ? PluginSetupState.WrittenByIxleNor
                : IsFactoryDefault(doc)
                    ? PluginSetupState.FactoryDefaults
                    : PluginSetupState.UserCustomised;

    /// <summary>
    /// The version in the marker, or <c>null</c> when there isn't one.
    /// </summary>
    public static string? StampedVersion(string xml) =>
        Parse(xml) is { } doc ? StampedVersion(doc) : null;

    /// <param name="xml">What to write. It must be well-formed XML with a
    /// root element.</param>
    public static string Stamp(string xml, string appVersion, DateTime installedAt)
    {
        // RootStart and the slicing below need a real root element, and Parse confirms there is
        // one.
        if (Parse(xml) is null)
            throw new InvalidOperationException(
                "Omnisphere Multi is not well-formed XML with a root element");

        // Replace a marker stamped on an earlier install rather than accumulate
        // them. The new marker goes directly before the root element; other
        // comments in the prolog are left alone. The date is year-first local
        // time, yyyy-MM-dd HH:mm:ss.
        var prolog = WithoutMarkers(xml[..RootStart(xml)]);
        var marker = $"<!--{AppMarker}:{appVersion} Installed:{
            installedAt.ToString("yyyy-MM-dd HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture)}-->";
        // The prolog keeps everything up to the root element except old markers, so the XML
        // declaration stays first.
        return prolog + marker + xml[RootStart(xml)..];
    }

    /// <summary>
    /// The index of the document's root element: whitespace, comments,
    /// processing instructions and declarations in the prolog are skipped.
    /// An unterminated one stops the scan where it begins.
    /// </summary>
    private static int RootStart(string xml)
    {
        var index = 0;

        while (true)
        {
            while (index < xml.Length && char.IsWhiteSpace(xml[index]))
                index++;

            if (index >= xml.Length || xml[index] != '<')
                return index;

            var rest = xml.AsSpan(index);

            var skipped = rest.StartsWith("<!--") ? Skip(xml, index, "-->")
                : rest.StartsWith("<?") ? Skip(xml, index, "?>")
                // A declaration such as <!DOCTYPE ...> ends at the next '>'
                : rest.StartsWith("<!") ? xml.IndexOf('>', index) + 1
                : -1;

            // A result of 0 happens when IndexOf finds no '>' and returns -1, which becomes 0
            // after the +1. Together with -1 from Skip, it stops the scan at the start of the
            // unterminated construct.
            if (skipped <= 0)
                return index;

            index = skipped;
        }
    }

    /// <summary>
    /// The first <paramref name="terminator"/> at or after
    /// <paramref name="from"/>, as an index just past it — or <c>-1</c> when
    /// there is none, which is what lets the caller tell "unterminated
    /// comment" apart from "no comment here".
    /// </summary>
    private static int Skip(string xml, int from, string terminator)
    {
        var end = xml.IndexOf(terminator, from, StringComparison.Ordinal);
        return end < 0 ? -1 : end + terminator.Length;
    }

    /// <summary>
    /// The prolog with its marker comments removed, so a re-stamp
    /// replaces one rather than accumulating them. Other comments stay;
    /// removal stops at an unterminated comment.
    /// </summary>
    private static string WithoutMarkers(string prolog)
    {
        // The search goes on past each comment that is not a marker, so a marker stamped after
        // other comments, just before the root element, is removed too.
        var from = 0;
        while (prolog.IndexOf("<!--", from, StringComparison.Ordinal) is var start and >= 0)
        {
            var end = prolog.IndexOf("-->", start, StringComparison.Ordinal);
            if (end < 0)
                return prolog;

            var body = prolog[(start + "<!--".Length)..end];

            if (!IsMarker(body))
            {
                from = end + "-->".Length;
                continue;
            }

            prolog = prolog[..start] + prolog[(end + "-->".Length)..];
        }

        return prolog;
    }

    /// <summary>
    /// The document, with whitespace preserved, or <c>null</c> when the text is
    /// not well-formed XML with a root element.
    /// </summary>
    private static XDocument? Parse(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
            return null;

        try
        {
            var document = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
            // A document that parses but has no root element is treated as unreadable, the same as
            // malformed text.
            return document.Root is null ? null : document;
        }
        catch (XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// The version in a marker comment, found either at document level or
    /// directly inside the root element.
    /// </summary>
    private static string? StampedVersion(XDocument doc)
    {
        // Only document-level comments and the root's direct child comments are searched. A marker
        // nested deeper is not seen.
        foreach (var comment in doc.Nodes().OfType<XComment>().Concat(
                     doc.Root?.Nodes().OfType<XComment>() ?? []))
        {
            var body = comment.Value.Trim();

            foreach (var marker in new[] { AppMarker, NodeMarker })
            {
                if (!body.StartsWith(marker + ":", StringComparison.Ordinal))
                    continue;

                var version = body[(marker.Length + 1)..];

                // "2 Installed:2013-1-9 15:37:19" → "2"
                var space = version.IndexOf(' ');
                // Everything after the marker and colon, up to the first space, is the version;
                // with no space the whole remainder is used.
                return space < 0 ? version : version[..space];
            }
        }
        return null;
    }

    private static bool IsMarker(string commentBody)
    {
        var body = commentBody.TrimStart();
        return body.StartsWith(AppMarker + ":", StringComparison.Ordinal) ||
            body.StartsWith(NodeMarker + ":", StringComparison.Ordinal);
    }

    /// <summary>
    /// Whether the file's <c>MIDIlearn2</c> learns are the factory set, in any
    /// order.
    /// </summary>
    private static bool IsFactoryDefault(XDocument doc)
    {
        // Learns from every MIDIlearn2 section are pooled. Duplicates count, so a repeated factory
        // learn stops the file from matching.
        var learns = doc.Descendants(MidiLearnSection).SelectMany(s => s.Elements(LearnElement)).
            Select(Canonical).Order(StringComparer.Ordinal).ToList();

        return learns.SequenceEqual(SortedFactoryLearnTable, StringComparer.Ordinal);
    }

    /// <summary>
    /// One learn in the form the table above is written in: the
    /// <see cref="MeaningfulAttributes"/> in their fixed order, then every other
    /// attribute sorted by name, then the element's content when it has any.
    /// </summary>
    private static string Canonical(XElement learn)
    {
        var attributes = learn.Attributes().
            Where(attribute => !MeaningfulAttributes.Contains(attribute.Name.LocalName)).
            OrderBy(attribute => attribute.Name.LocalName, StringComparer.Ordinal);

        // Values are compared verbatim.
        var core = MeaningfulAttributes.Select(name => $"{name}={learn.Attribute(name)?.Value}").
            Concat(attributes.Select(attribute => $"{attribute.Name.LocalName}={attribute.Value}"));

        // Content is joined as raw node text, so child markup takes part in the comparison.
        var content = string.Concat(learn.Nodes()).Trim();

        return string.Join(",", core) + (content.Length == 0 ? "" : ",Content=" + content);
    }
}
