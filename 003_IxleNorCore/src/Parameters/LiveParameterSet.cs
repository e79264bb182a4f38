using System.Collections.Concurrent;
using System.Linq;

namespace IxleNor.Core.Parameters;

/// <summary>
/// The transient parameter surface: the catalogue and its live values,
/// discovered from a <c>params/list</c> sweep rather than loaded through the
/// save pipeline.
///
/// <para>
/// Cross-thread by construction: transport-thread writes race the readers,
/// so the three indexes are <see cref="ConcurrentDictionary{TKey,TValue}"/>.
/// ParamRef minting is guarded by a <see cref="Lock"/>; reads stay lock-free.
/// </para>
///
/// <para>
/// <b>One value, three indexes</b>: the id and ref lookups must resolve to
/// the same <see cref="LiveParam"/> instance. Writes go by key, not by
/// replacing the dictionary wholesale.
/// </para>
/// </summary>
public sealed class LiveParameterSet
{
    /// <summary>
    /// Keyed by live id. This index is the source of truth for Count, IsEmpty and RebuildRefs.
    /// </summary>
    private readonly ConcurrentDictionary<int, LiveParam> _byId = new();
    private readonly ConcurrentDictionary<ParamRef, LiveParam> _byRef = new();
    /// <summary>
    /// Lets a refreshed id keep its ParamRef across Set calls.
    /// </summary>
    private readonly ConcurrentDictionary<int, ParamRef> _refById = new();
    private readonly ParamRefAssigner _assigner = new();
    private readonly Lock _assigning = new();

    public int Count => _byId.Count;

    public bool IsEmpty => _byId.IsEmpty;

    /// <summary>The full catalogue, in live-id order.</summary>
    public IEnumerable<LiveParam> InIdOrder => _byId.Values.OrderBy(p => p.Id);

    /// <summary>
    /// Stores or refreshes an entry; a new entry is minted its ParamRef, a
    /// refreshed entry keeps the one it already has. Any thread may call it.
    /// </summary>
    public ParamRef Set(LiveParam param)
    {
        ParamRef reference;
        // Check then mint run under the lock, so two threads setting the same new id mint once.
        using (_assigning.EnterScope())
        {
            if (!_refById.TryGetValue(param.Id, out reference))
            {
                reference = _assigner.Next(param.Name);
                _refById[param.Id] = reference;
            }
        }

        // A refresh with the same id replaces the instance in both indexes, so ById and ByRef keep
        // agreeing.
        _byId[param.Id] = param; // the same instance in every index
        _byRef[reference] = param;
        return reference;
    }

    public LiveParam? ById(int id) => _byId.TryGetValue(id, out var param) ? param : null;

    public LiveParam? ByRef(ParamRef paramRef) =>
        _byRef.TryGetValue(paramRef, out var param) ? param : null;

    public ParamRef? RefOf(int liveId) => _refById.TryGetValue(liveId, out var r) ? r : null;

    /// <summary>
    /// Re-runs the assigner over the entries in live-id order, so the same
    /// catalogue always yields the same paramRefs (a duplicate name's ordinal
    /// depends on how many identical names precede it).
    /// </summary>
    public void RebuildRefs()
    {
        // The lock covers only the assigner. Set calls running during a rebuild can see cleared
        // ref indexes.
        using (_assigning.EnterScope())
        {
            _assigner.Clear();
            _refById.Clear();
            _byRef.Clear();
            foreach (var param in _byId.Values.OrderBy(p => p.Id))
            {
                var reference = _assigner.Next(param.Name);
                _refById[param.Id] = reference;
                _byRef[reference] = param;
            }
        }
    }

    public void Clear()
    {
        // The ref indexes and the assigner are cleared under the lock, so a concurrent Set mints
        // either before the reset or after it.
        using (_assigning.EnterScope())
        {
            _byId.Clear();
            _byRef.Clear();
            _refById.Clear();
            _assigner.Clear();
        }
    }
}
