/*
 * Turns delegates into progress-callback objects. The plain and generic callbacks pass progress
 * and completion on to delegates that may be null, in which case nothing runs. The generic form
 * also hands the operation's result to its completion delegate. The main-thread subclasses resolve
 * a dispatcher from the IoC container when they are built and wrap each call in a main-thread
 * request. Your delegates therefore run wherever the dispatcher runs them, not on the reporting
 * thread. ProgressFrequencyRatio is only stored and exposed for the operation to read.
 */
using System;

namespace Snap.Core.Services
{
	public class ConcreteProgressOperationCallback : IOperationProgressCallback
	{
		private readonly Action<bool, Exception> _onOperationCompleted;
		private readonly Action<long, long> _onProgressChanged;

		public ConcreteProgressOperationCallback(float progressFrequencyRatio, Action<long, long> onProgressChanged,
			Action<bool, Exception> onOperationCompleted)
		{
			// Stored as given, with no range check.
			ProgressFrequencyRatio = progressFrequencyRatio;
			_onProgressChanged = onProgressChanged;
			_onOperationCompleted = onOperationCompleted;
		}

		public float ProgressFrequencyRatio { get; }

		public virtual void OnProgressChanged(long unitsReceived, long totalUnits)
		{
			// A null delegate makes this a no-op.
			_onProgressChanged?.Invoke(unitsReceived, totalUnits);
		}

		public virtual void OnOperationCompleted(bool wasCancelled, Exception error)
		{
			_onOperationCompleted?.Invoke(wasCancelled, error);
		}
	}

	/// <summary>
	/// Same as the plain callback, plus a result value passed through on completion.
	/// </summary>
	public class ConcreteProgressOperationCallback<T> : IOperationProgressCallback<T>
	{
		private readonly Action<bool, Exception, T> _onOperationCompleted;
		private readonly Action<long, long> _onProgressChanged;

		public ConcreteProgressOperationCallback(float progressFrequencyRatio, Action<long, long> onProgressChanged,
			Action<bool, Exception, T> onOperationCompleted)
		{
			ProgressFrequencyRatio = progressFrequencyRatio;
			_onProgressChanged = onProgressChanged;
			_onOperationCompleted = onOperationCompleted;
		}

		public float ProgressFrequencyRatio { get; }

		public virtual void OnProgressChanged(long unitsReceived, long totalUnits)
		{
			_onProgressChanged?.Invoke(unitsReceived, totalUnits);
		}

		public virtual void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject)
		{
			_onOperationCompleted?.Invoke(wasCancelled, error, returnObject);
		}
	}

	#region Main Thread Callbacks

	public class MainThreadOperationCallback : ConcreteProgressOperationCallback
	{
		private readonly IMainThreadDispatcher _dispatcher;

		public MainThreadOperationCallback(float progressFrequencyRatio, Action<long, long> onProgressChanged,
			Action<bool, Exception> onOperationCompleted)
			: base(progressFrequencyRatio, onProgressChanged, onOperationCompleted)
		{
			// Resolved once per instance at construction, so the container must be set up before
			// any such callback is created.
			_dispatcher = Ioc.CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
		}

		public override void OnProgressChanged(long unitsReceived, long totalUnits)
		{
			// The lambda captures the arguments. The base call runs when the dispatcher executes
			// the request, not necessarily before this method returns.
			_dispatcher.RequestMainThreadAction(() => base.OnProgressChanged(unitsReceived, totalUnits));
		}

		public override void OnOperationCompleted(bool wasCancelled, Exception error)
		{
			_dispatcher.RequestMainThreadAction(() => base.OnOperationCompleted(wasCancelled, error));
		}
	}

	public class MainThreadOperationCallback<T> : ConcreteProgressOperationCallback<T>
	{
		private readonly IMainThreadDispatcher _dispatcher;

		public MainThreadOperationCallback(float progressFrequencyRatio, Action<long, long> onProgressChanged,
			Action<bool, Exception, T> onOperationCompleted)
			: base(progressFrequencyRatio, onProgressChanged, onOperationCompleted)
		{
			_dispatcher = Ioc.CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
		}

		public override void OnProgressChanged(long unitsReceived, long totalUnits)
		{
			_dispatcher.RequestMainThreadAction(() => base.OnProgressChanged(unitsReceived, totalUnits));
		}

		public override void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject)
		{
			// Also captures returnObject, so the completion delegate gets the result on the
			// dispatcher's thread.
			_dispatcher.RequestMainThreadAction(() => base.OnOperationCompleted(wasCancelled, error, returnObject));
		}
	}
	#endregion
}
