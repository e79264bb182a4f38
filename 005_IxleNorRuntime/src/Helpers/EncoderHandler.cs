/*
 * Debounces encoder ticks. Each turn adds plus or minus 1 to a running total and restarts a 100 ms
 * delay. Only when no further turn arrives within that delay is ValueChanged raised with the net
 * total, which is then reset to zero. For example, right, right, right, left in quick succession
 * raises one event with 2.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxleNor.Runtime.Helpers;

public class EncoderHandler
{
	private readonly int _debounceInterval = 100;
	private int _targetValue;
	private CancellationTokenSource _debounceCancellationTokenSource;

	public EncoderHandler()
	{
		_debounceCancellationTokenSource = new CancellationTokenSource();
	}

	public event EventHandler<int> ValueChanged;

	public void OnEncoderTurned(bool turnedRight)
	{
		_targetValue += turnedRight ? 1 : -1;

		// reset the cancellation token source
		_debounceCancellationTokenSource.Cancel();
		// The previous source is cancelled first, so its pending delay throws and that earlier
		// debounce never fires; the new token belongs to the restarted delay.
		_debounceCancellationTokenSource = new CancellationTokenSource();

		// start debouncing
		DebounceAsync(_debounceCancellationTokenSource.Token);
	}

	private async void DebounceAsync(CancellationToken cancellationToken)
	{
		try
		{
			await Task.Delay(_debounceInterval, cancellationToken);
			// Guards against a cancel that lands after the delay completed but before this check.
			if (!cancellationToken.IsCancellationRequested)
			{
				ValueChanged?.Invoke(this, _targetValue);
				_targetValue = 0;
			}
		}
		catch (TaskCanceledException)
		{
			// debounce got cancelled
		}
	}
}
