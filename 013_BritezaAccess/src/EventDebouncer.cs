/*
 * Coalesces bursts of calls: Debounce records the latest action and its time, and one async loop
 * runs that last action once no new call has come within the delay.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Access
{
	public class EventDebouncer
	{
		// Private data members
		private readonly TimeSpan _eventDelay;
		private readonly ILog _logger;
		private bool _running;
		private Action _lastEventAction;
		private DateTime _lastEventTime;

		public EventDebouncer(TimeSpan eventDelay, ILog logger = null)
		{
			_eventDelay = eventDelay;
			_logger = logger;
		}

		// Methods
		public void Debounce(Action action)
		{
			_lastEventTime = DateTime.UtcNow;
			_lastEventAction = action;

			if (!_running)
			{
				Run();
			}
		}

		/// <summary>
		/// firstEvent is unused here but is passed so an override can consider when the burst
		/// began; the default fires once the delay has passed since the last call.
		/// </summary>
		protected virtual bool ShouldFireEvent(DateTime now, DateTime lastEvent, DateTime firstEvent, TimeSpan delay)
		{
			return now - lastEvent >= delay;
		}

		private async void Run()
		{
			_running = true;
			var firstEventTime = DateTime.UtcNow;
			while (true)
			{
				var now = DateTime.UtcNow;
				if (ShouldFireEvent(now, _lastEventTime, firstEventTime, _eventDelay))
				{
					break;
				}

				// Sleeps only the remaining delay. Example: delay 300 ms and calls at 0 and 200
				// ms, so the loop waits 300, sees 100 elapsed, waits 200, then runs the second
				// action at 500 ms.
				await Task.Delay(_eventDelay - (now - _lastEventTime));
			}

			// Cleared before the action runs, so a Debounce made from within the action starts a
			// new loop.
			_running = false;

			PerformAction();
		}

		private void PerformAction()
		{
			// Exceptions are logged, not rethrown, since nothing awaits this async void path.
			try
			{
				_lastEventAction();
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, ex.Message);
			}
		}
	}
}
