/*
 * Keeps one suppress flag and one one-shot timer per index. StartIgnoringFeedback sets the flag
 * and arms that index's timer, whose callback clears the flag after the configured time. Calling
 * it again before expiry re-arms the timer and so extends the window.
 */
using System.Threading;

namespace IxleNor.Runtime.Helpers
{
	public class FeedbackSuppressor
	{
		private readonly Timer[] _timers;
		private readonly bool[] _ignoreFeedback;
		private readonly int _suppresionTimeMs;

		public FeedbackSuppressor(int count, int suppresionTimeMs)
		{
			_timers = new Timer[count];
			_ignoreFeedback = new bool[count];
			_suppresionTimeMs = suppresionTimeMs;

			for (int i = 0; i < count; i++)
			{
				// Copies the loop variable so that each timer's callback clears its own slot.
				var index = i;
				// A timer built with only a callback does not run until Change arms it.
				_timers[i] = new Timer(_ => StopIgnoringFeedback(index));
			}
		}

		public void StartIgnoringFeedback(int index)
		{
			_ignoreFeedback[index] = true;
			// Timeout.Infinite as the period makes the timer fire once.
			_timers[index].Change(_suppresionTimeMs, Timeout.Infinite);
		}

		public bool IsIgnoringFeedback(int index)
		{
			// encoders sometimes send -1 as index
			if (index >= _ignoreFeedback.Length || index == -1)
			{
				return false;
			}

			return _ignoreFeedback[index];
		}

		private void StopIgnoringFeedback(int index)
		{
			_ignoreFeedback[index] = false;
		}
	}
}
