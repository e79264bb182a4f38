using System.Collections.Generic;

namespace IxleNor.Core.Daw.LogicPro;

/// <summary>Result of rewriting the cache for an edit (add/delete/replace).</summary>
public sealed record LogicCacheEdit(
    LogicCacheEditOutcome Outcome,
    byte[] Cache,
    IReadOnlyList<string> RemovedModels);
