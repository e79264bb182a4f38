using System;
using System.Collections.Generic;
using IxleNor.Core.Logging;

namespace IxleNor.Runtime.Helpers;

/// <summary>
/// Detects major parameter changes (like applying a new instrument/patch)
/// by comparing incoming parameter names/IDs against previously known values.
/// </summary>
public class ParameterChangeDetector
{
	private readonly ILoggerService _logger;
	private readonly string _logPrefix = "PARAM_DETECT";
	private readonly Dictionary<int, string> _lastKnownParameterNames = new();
	private int _pendingChangeCount;

	public ParameterChangeDetector(ILoggerService logger)
	{
		_logger = logger;
	}

	/// <summary>
	/// Event raised when a significant parameter change is detected.
	/// </summary>
	public event EventHandler? SignificantChangeDetected;

	/// <summary>
	/// Minimum count of changed parameter names needed to consider it a "major" change
	/// (e.g., applying a new instrument). Default: 5.
	/// </summary>
	public int SignificantChangeThreshold { get; set; } = 5;

	/// <summary>
	/// Track a single parameter update. Checks if the name changed
	/// compared to what we last saw for this ID — suggesting a full preset load.
	/// </summary>
	public void TrackParameter(int id, string name)
	{
		// Blank names are ignored and never stored, so they cannot count as a change.
		if (string.IsNullOrWhiteSpace(name))
			return;

		if (_lastKnownParameterNames.TryGetValue(id, out var oldName))
		{
			if (!string.Equals(oldName, name, StringComparison.Ordinal))
			{
				_logger.LogDebug($"Parameter {id} name changed: '{oldName}' → '{name}'", _logPrefix);
				// The count accumulates across calls until the threshold fires or OnDeviceInfoDone
				// resets it.
				_pendingChangeCount++;

				if (_pendingChangeCount >= SignificantChangeThreshold)
				{
					_logger.Log($"Significant parameter change detected ({_pendingChangeCount} names changed) — likely instrument/preset change", _logPrefix);
					SignificantChangeDetected?.Invoke(this, EventArgs.Empty);
					_pendingChangeCount = 0;
				}
			}
		}

		// A first-seen ID is only recorded, never counted, so the first sync after Reset never
		// signals a change.
		_lastKnownParameterNames[id] = name;
	}

	/// <summary>
	/// Track a batch of parameter updates. Compares against last known set.
	/// Returns true if a significant change was detected.
	/// </summary>
	public bool TrackParameterBatch(IEnumerable<IxleNor.Core.Parameters.ParameterInfo> parameters)
	{
		// Batch changes are counted locally and do not touch _pendingChangeCount.
		var changed = 0;

		foreach (var p in parameters)
		{
			if (string.IsNullOrWhiteSpace(p.Name))
				continue;

			if (_lastKnownParameterNames.TryGetValue(p.Id, out var oldName))
			{
				if (!string.Equals(oldName, p.Name, StringComparison.Ordinal))
					changed++;
			}

			_lastKnownParameterNames[p.Id] = p.Name;
		}

		if (changed >= SignificantChangeThreshold)
		{
			_logger.Log($"Batch: {changed} parameter names changed — likely instrument/preset change", _logPrefix);
			SignificantChangeDetected?.Invoke(this, EventArgs.Empty);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Mark the end of a device info sync. If enough parameter names changed,
	/// fires the SignificantChangeDetected event.
	/// </summary>
	public void OnDeviceInfoDone()
	{
		if (_pendingChangeCount >= SignificantChangeThreshold)
		{
			_logger.Log($"Device sync complete with {_pendingChangeCount} parameter changes — triggering refresh", _logPrefix);
			SignificantChangeDetected?.Invoke(this, EventArgs.Empty);
		}
		// The counter is cleared whether or not the event fired, so changes never carry over
		// between syncs.
		_pendingChangeCount = 0;
	}

	/// <summary>
	/// Reset detection state (e.g., when switching plugins).
	/// </summary>
	public void Reset()
	{
		_lastKnownParameterNames.Clear();
		_pendingChangeCount = 0;
		_logger.LogDebug("Parameter change detector reset", _logPrefix);
	}

	/// <summary>
	/// Number of distinct parameter IDs currently tracked.
	/// </summary>
	public int TrackedParameterCount => _lastKnownParameterNames.Count;
}
