/*
 * Countdown for a highlight, as time left and total; gaze dwell passes milliseconds.
 */
namespace Briteza.Access
{
	public struct HighlightTiming
	{
		public HighlightTiming(int timeLeft, int totalTime)
		{
			TimeLeft = timeLeft;
			TotalTime = totalTime;
		}

		public int TimeLeft { get; }

		public int TotalTime { get; }
	}
}
