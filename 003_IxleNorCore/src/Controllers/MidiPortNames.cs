using System;
using System.Collections.Generic;
using System.Linq;

namespace IxleNor.Core.Controllers;

/// <summary>How a MIDI client names its ports on this platform</summary>
/// <remarks>ALSA has no such convention; an audio-MIDI bridge guesses one.</remarks>
public static class MidiPortNames
{
    /// <summary>The guess matching is done on</summary>
    /// <remarks>
    /// On Windows a trailing index is removed and a "MIDIIN"/"MIDIOUT" prefix
    /// becomes "MIDI". On every platform a trailing "Out" on an input, or
    /// "In" on an output, is removed.
    /// </remarks>
    /// <param name="portName">Port reported by the MIDI backend</param>
    /// <param name="isInput">Whether <paramref name="portName"/> is an input</param>
    /// <param name="windows">Whether the backend has the convention at all</param>
    /// <returns>The port's name with the convention removed</returns>
    public static string Comparable(string portName, bool isInput, bool windows)
    {
        // Padding is trimmed first so the suffix checks below see the real end of the name.
        var name = portName.Trim();

        if (windows)
        {
            name = WithoutWindowsIndex(name);

            // Only the prefix for this port's own direction is changed. An output named with
            // MIDIIN stays as it is.
            string queued = isInput ? "MIDIIN" : "MIDIOUT";
            if (name.StartsWith(queued, StringComparison.OrdinalIgnoreCase))
                name = "MIDI" + name[queued.Length..];
        }

        // The leading space is required, so "Zoom" is not cut down to "Zo".
        var opposite = isInput ? " Out" : " In";
        return name.EndsWith(opposite, StringComparison.OrdinalIgnoreCase)
            ? name[..^opposite.Length]
            : name;
    }

    /// <summary>The identification guess, with the index Windows assigns stripped</summary>
    /// <remarks>
    /// The index is a trailing " &lt;digits&gt;"; a name without a space before
    /// its last word is left alone.
    /// </remarks>
    /// <param name="portName">The name with backend padding already trimmed</param>
    /// <returns>The name without the trailing index</returns>
    public static string WithoutWindowsIndex(string portName)
    {
        var name = portName.Trim();
        var separator = name.LastIndexOf(' ');
        // A space at position 0 or no space at all means there is no separate last word, so a name
        // that is only a number stays unchanged.
        if (separator <= 0) return name;

        var tail = name[(separator + 1)..];
        // The tail has to be made of ASCII digits only. "Port 2a" keeps its tail.
        return tail.Length > 0 && tail.All(char.IsAsciiDigit) ? name[..separator].TrimEnd() : name;
    }

    /// <summary>The output a bridged input was connected to</summary>
    /// <param name="inputPortName">Backend name of the input, suffix and unique index intact</param>
    /// <param name="outputNames">Backend names of the outputs, in enumeration order</param>
    /// <param name="windows">Whether the backend has the convention and the guesses are needed</param>
    /// <param name="isSoftwarePort">
    /// Whether an output is the bridge's own facing end; such outputs are
    /// skipped by the substring match.
    /// </param>
    /// <remarks>
    /// Exact matching of the comparable names first, then substring matching
    /// against outputs that are not the bridge's own facing end.
    /// </remarks>
    /// <returns>Index of the matching output, or -1</returns>
    public static int OutputFor(
        string inputPortName,
        IReadOnlyList<string> outputNames,
        bool windows,
        Func<string, bool> isSoftwarePort)
    {
        var input = Comparable(inputPortName, isInput: true, windows);

        // Exact matches win over substring matches, so a port that merely contains the input's
        // name cannot take the pairing first.
        for (var i = 0; i < outputNames.Count; i++)
        {
            if (Comparable(outputNames[i], isInput: false, windows).Equals(input, StringComparison.OrdinalIgnoreCase))
                return i;
        }

        for (var i = 0; i < outputNames.Count; i++)
        {
            // The substring test runs on the comparable output name. The software-port test runs
            // on the raw backend name.
            if (Comparable(outputNames[i], isInput: false, windows).Contains(input, StringComparison.OrdinalIgnoreCase)
                && !isSoftwarePort(outputNames[i]))
                return i;
        }

        return -1;
    }
}
