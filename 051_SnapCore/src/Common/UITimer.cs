using System;
using System.Timers;
using System.Threading.Tasks;
using Snap.Core.Services;


namespace Snap.Core.Common
{
	/// <summary>
	/// A wrapper around the DotNET.Timer with some extra helpful features 
	/// such as disabling events when the user has stopped the timer (if
	/// the timer fires after we have trigger a stop), and optionally
	/// running the tick on the main thread.
	/// </summary>
	public class UITimer : IDisposable
	{
		private readonly IMainThreadDispatcher _mainThreadDispatcher;
		private Timer _timer;
		private Func<Task> _tickFunc;
		private Action _tickAction;

		

		public UITimer(IMainThreadDispatcher mainThreadDispatcher)
		{
			_mainThreadDispatcher = mainThreadDispatcher;

			// AutoReset repeats the tick every interval until Stop; nothing fires before Start.
			_timer = new Timer();
			_timer.Enabled = false;
			_timer.AutoReset = true;
			_timer.Elapsed += OnTimerElapsed;
		}

		public object Tag { get; set; }
		public bool IsRunning => _timer?.Enabled ?? false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_timer != null)
				{
					Stop();
					_timer.Elapsed -= OnTimerElapsed;
					_timer.Dispose();
					_timer = null;
				}
			}
		}

		public void Start(int timeoutMs, Action tickAction = null)
		{
			_tickAction = tickAction;
			SetInterval(timeoutMs);
		}

		/// <summary>
		/// Each overload sets only its own callback field.
		/// </summary>
		public void Start(int timeoutMs, Func<Task> tickFunc = null)
		{
			_tickFunc = tickFunc;
			SetInterval(timeoutMs);
		}

		public void Stop()
		{
			// Any value of zero or less disables the timer and leaves the interval unchanged.
			SetInterval(-1);
		}

		protected virtual void OnUpdate()
		{
		}

		private void Update()
		{
			_tickAction?.Invoke();
			// The Func<Task> is invoked but its task is not awaited; order is action, then func,
			// then OnUpdate.
			_tickFunc?.Invoke();
			OnUpdate();
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs args)
		{
			// Drops an Elapsed event that was already on its way when Stop ran.
			if (!IsRunning)
			{
				return;
			}

			// With no dispatcher the tick runs on the timer's thread pool thread, not the main
			// thread.
			if (_mainThreadDispatcher == null)
			{
				Update();
				return;
			}

			_mainThreadDispatcher.RequestMainThreadAction(Update);
		}

		private void SetInterval(int timeoutMs)
		{
			if (_timer != null)
			{
				if (timeoutMs > 0)
				{
					_timer.Interval = timeoutMs;
					_timer.Enabled = true;
					return;
				}
				_timer.Enabled = false;
			}
		}
	}
}
