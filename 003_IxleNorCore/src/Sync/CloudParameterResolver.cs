using System;
using System.Collections.Generic;
using System.Linq;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Sync;

/// <summary>
/// Turns a downloaded profile's parameter coordinates into refs valid on this
/// machine — see ADR-0008.
///
/// A profile records where each value sits in the game it was made on. Those
/// coordinates only coincide with the local layout for the author's own machine;
/// replaying them verbatim is as wrong for a friend's rig as their timing is for
/// ours. The parameter <i>name</i> is what connects the two — but a name is
/// display, and it is not unique: DR 2024 alone has "Extended properties" and
/// "ExtProp" in both bands and "Show details" twice, so a name-only matcher picks
/// a value arbitrarily and names the wrong label.
///
/// Matching is most specific first:
/// <list type="number">
///   <item>the recorded <c>UniqueId</c>, when the plugin exposes that name still
///         (Bridge 3.1's own stability mechanism);</item>
///   <item>else the recorded index, reporting when the name it carries locally
///         differs;</item>
///   <item>else the name alone — the first one, with a warning, when it
///         repeats.</item>
/// </list>
/// Anything unmatched comes back <c>null</c> and is named, counted and left for
/// the apply loop's existing skip — never invented, never half-resolved.
///
/// Empty local parameters are not matched against — no parameters is the same
/// state as ADR-0001's "no bridge plugin at all", both of which are discovery
/// failure; the profile's name is passed through unchanged.
/// </summary>
public sealed class CloudParameterResolver
{
    private readonly IReadOnlyList<Parameter> _parameters;
    private readonly string _pluginName;
    private readonly Action<string> _log;
    private readonly ParamRefIndex _refs;

    // The value a plugin reports before any game is running — matching this to
    // anything would be a fluke (see InGameDetectionOptions.NoBridgeData).
    private const string NoUniqueId = "N/A";

    public CloudParameterResolver(IReadOnlyList<Parameter> parameters, string pluginName, Action<string> log)
    {
        _parameters = parameters;
        _pluginName = pluginName;
        _log = log;
        _refs = new ParamRefIndex(_parameters);
    }

    public int Mappings { get; private set; }
    public int Fitting { get; private set; }

    /// <summary>
    /// True when most mappings would not have given the name they carry. That no
    /// longer means the profile is wrong — a name the local machine lacks can
    /// still resolve by UniqueId or index — but it still means it was made on a
    /// different rig, which is the case ADR-0008 exists for, so the summary line
    /// keeps describing it.
    /// </summary>
    public bool ProfileIsForeign => Mappings > 0 && Fitting * 2 < Mappings;

    /// <summary>
    /// <c>null</c> when this machine can put nothing where the profile says it
    /// went. The <see cref="ParamRef"/> names the parameter <i>under the
    /// profile's name</i> — that is the point: the next machine it lands on, and
    /// this one after a game restart, both resolve it the same way.
    /// </summary>
    public ParamRef? Resolve(CloudParameterMapping mapping)
    {
        // If discovery found nothing for this plugin we must not report the whole
        // profile as unmatchable — the profile's name is passed through instead.
        if (_parameters.Count == 0)
            return new ParamRef(mapping.Name);

        // Counted only when local parameters exist, so ProfileIsForeign reflects real matching
        // attempts and not pass-throughs.
        Mappings++;

        var (local, byUniqueId) = Match(mapping);
        if (local == null)
            return null;

        // A UniqueId hit counts as fitting even if the local name differs, since the id is the
        // stronger proof of identity.
        if (byUniqueId || local.Name == mapping.Name)
            Fitting++;

        // The ref keeps the profile's name so the *next* machine it lands on
        // resolves it the same way.
        return _refs.ById(local.Id) ?? new ParamRef(mapping.Name);
    }

    private (Parameter? Local, bool ByUniqueId) Match(CloudParameterMapping mapping)
    {
        // 1. UniqueId — stable across machines AND restarts, which is the whole
        //    reason Bridge 3.1 introduced it.
        if (mapping.UniqueId is { Length: > 0 } uid && uid != NoUniqueId)
        {
            // Only the first parameter with this id is taken; ids are assumed unique locally.
            var byUid = _parameters.FirstOrDefault(p => p.UniqueId == uid);
            if (byUid != null)
                return (byUid, true);

            // Not the same game, or the plugin still dates from before that
            // UniqueId existed (DR 2024). Either is foreign, not broken — fall
            // back to index and name together, then to a name that occurs once.
            _log($"'{mapping.Name}' has UniqueId {uid}, which '{_pluginName}' does not expose — " +
                 "matching by index and name instead");

            // When the id misses, index and name must agree together; a null recorded Index only
            // matches parameters that also have no index. Failing that, only an unambiguous name
            // is accepted, unlike the plain name path below.
            return (_parameters.FirstOrDefault(p => p.Index == mapping.Index && p.Name == mapping.Name)
                    ?? MatchByUniqueName(mapping), false);
        }

        // 2. Index — exact in MultiGrip, and the cheap verification for DR: a
        //    matching name at a matching index is no longer a guess.
        if (mapping.Index is { } index)
        {
            // An index match is accepted even when the name differs; the mismatch is logged but
            // still returned, and it does not count as fitting.
            var local = _parameters.FirstOrDefault(p => p.Index == index);

            if (local == null)
                _log($"'{mapping.Name}' has index {index}, which '{_pluginName}' does not expose");
            else if (local.Name != mapping.Name)
                _log($"index {index} is '{mapping.Name}' in the profile but '{local.Name}' locally");

            return (local, false);
        }

        // 3. Name alone; the first one if it repeats.
        return (MatchByName(mapping), false);
    }

    /// <summary>
    /// For a mapping whose UniqueId and index no longer resolve: the name alone
    /// still matches when it occurs exactly once locally. A name repeated in the
    /// local metadata (DR has "Extended properties" twice and "Show details"
    /// twice) is left unmapped rather than picked arbitrarily.
    /// </summary>
    private Parameter? MatchByUniqueName(CloudParameterMapping mapping)
    {
        // Take(2) is enough to tell "once" from "more than once" without scanning every duplicate.
        var byName = _parameters.Where(p => p.Name == mapping.Name).Take(2).ToList();

        if (byName.Count == 1)
            return byName[0];

        _log(byName.Count == 0
            ? $"'{mapping.Name}' is not a parameter of '{_pluginName}'"
            : $"'{mapping.Name}' occurs more than once in '{_pluginName}' — leaving it unmapped");

        return null;
    }

    private Parameter? MatchByName(CloudParameterMapping mapping)
    {
        // Unlike MatchByUniqueName, a repeated name still resolves here, to the first occurrence
        // in list order, because there is no id or index to say which one was meant.
        var local = _parameters.FirstOrDefault(p => p.Name == mapping.Name);
        if (local == null)
            _log($"'{mapping.Name}' is not a parameter of '{_pluginName}'");
        else if (_parameters.Count(p => p.Name == mapping.Name) > 1)
            _log($"'{mapping.Name}' occurs more than once and the profile does not say which — using the first");
        return local;
    }
}
