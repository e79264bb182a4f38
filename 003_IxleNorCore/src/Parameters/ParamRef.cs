using System;
using System.Collections.Generic;
using System.Linq;
namespace IxleNor.Core.Parameters;

/// <summary>One parameter of a plugin, named by its name and by where it falls among parameters that share that name.</summary>
/// <remarks>
/// <para>
/// A name may repeat, so a reference always carries the occurrence: the first parameter with a name is
/// occurrence 0, the second occurrence 1.
/// </para>
/// <para>
/// <see cref="Occurrence"/> is computed from plugin metadata by <see cref="ParamRefAssigner"/>.
/// </para>
/// </remarks>
public readonly record struct ParamRef(string Name, int Occurrence)
{
    /// <summary>A reference to the first parameter with this name.</summary>
    public ParamRef(string name) : this(name, 0) { }

    /// <summary>The name, followed by a number from 2 on when the name repeats.</summary>
    public string Label => Occurrence == 0 ? Name : $"{Name} {Occurrence + 1}";

    /// <summary>
    /// Label is one-based for display: occurrence 1 of "Gain" shows as "Gain 2".
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>Computes <see cref="ParamRef.Occurrence"/> while walking plugin metadata in order.</summary>
/// <remarks>
/// <para>
/// One assigner per plugin metadata load: call <see cref="Next"/> once per parameter, in <c>Index</c> order, and
/// stamp the result. The first parameter named "Frequency" is occurrence 0, the second occurrence 1.
/// </para>
/// <para>Matching is case-sensitive ordinal: "Gain" and "gain" are different parameters.</para>
/// </remarks>
public sealed class ParamRefAssigner
{
    private readonly Dictionary<string, int> _counts = new(StringComparer.Ordinal);

    public ParamRef Next(string name)
    {
        // A name not seen yet leaves occurrence at 0, so the first "Frequency" gets 0 and stores 1
        // for the next one.
        _counts.TryGetValue(name, out var occurrence);
        _counts[name] = occurrence + 1;
        return new ParamRef(name, occurrence);
    }

    /// <summary>
    /// Clearing restarts every count at 0; only do so before walking a fresh metadata load, or
    /// later references will repeat earlier occurrences.
    /// </summary>
    public void Clear() => _counts.Clear();
}

/// <summary>
/// A plugin snapshot's parameters indexed by their <see cref="ParamRef"/>, so an imported profile can be
/// resolved against the plugin's parameters.
/// </summary>
/// <remarks>Built once per plugin metadata load (the assigner's state makes it single-pass) and shared.</remarks>
public sealed class ParamRefIndex
{
    public ParamRefIndex(IEnumerable<Core.Parameters.Parameter> parameters)
    {
        var assigner = new ParamRefAssigner();
        // Occurrence depends on order, so parameters are walked by Index whatever order the caller
        // gives them in.
        foreach (var parameter in parameters.OrderBy(p => p.Index))
        {
            var reference = assigner.Next(parameter.Name);
            // TryAdd keeps the first reference when an id or index appears twice; the later
            // duplicate is still counted by the assigner.
            _byParameterId.TryAdd(parameter.Id, reference);
            _byParameterIndex.TryAdd(parameter.Index, reference);
        }
    }

    /// <summary>
    /// Shared instance with no parameters; every lookup on it returns null.
    /// </summary>
    public static ParamRefIndex Empty { get; } = new(Array.Empty<Core.Parameters.Parameter>());

    /// <summary>The reference of the parameter with this id, or <see langword="null"/> when there is none.</summary>
    public ParamRef? ById(int parameterId) =>
        _byParameterId.TryGetValue(parameterId, out var reference) ? reference : null;

    /// <summary>The reference of the parameter at this index, or <see langword="null"/> when there is none.</summary>
    public ParamRef? ByIndex(int parameterIndex) =>
        _byParameterIndex.TryGetValue(parameterIndex, out var reference) ? reference : null;

    private readonly Dictionary<int, ParamRef> _byParameterId = new();
    private readonly Dictionary<int, ParamRef> _byParameterIndex = new();
}
