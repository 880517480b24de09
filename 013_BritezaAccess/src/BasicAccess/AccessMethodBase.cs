/*
 * Shared base for access methods: it holds the state, the update and cue services and an optional
 * logger, and gives subclasses guarded helpers. Setting State raises StateChanged with the old and
 * new values, but only when the value actually changes. The feedback and update helpers do nothing
 * while Disabled or Stopped. So a subclass must set Started or Paused before calling
 * MaybeStartUpdates, and must stop feedback and updates before setting Stopped.
 * MaybeFilterAccessibilitySelectable is the common gate that decides whether an item may be acted
 * on in the current state.
 */
using System;

namespace Briteza.Access.BasicAccess
{
	public abstract class AccessMethodBase
		: IAccessMethod, IDisposable
	{
		private readonly Type _cachedTypeInfo;
		private readonly IBritezaAccessibilityCueService _cueService;
		private readonly ILog _logger;
		private readonly IBritezaAccessUpdateService _updateService;
		private AccessMethodState _state;

		protected AccessMethodBase(AccessMethodType accessMethodType, IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
		{
			Type = accessMethodType;
			_updateService = updateService;
			_cueService = cueService;
			_logger = logger;
			// The concrete type is read once so LogTrace can prefix each message with the subclass
			// name.
			_cachedTypeInfo = GetType();
		}

		public AccessMethodType Type { get; }

		public AccessMethodState State
		{
			get { return _state; }
			protected set
			{
				if (_state != value)
				{
					AccessMethodState oldState = _state;
					_state = value;
					StateChanged?.Invoke(oldState, _state);
				}
			}
		}

		public abstract void Start();
		public abstract void Pause();
		public abstract void Stop();
		public abstract void OnSwitchEvent(SwitchInfo switchInfo);
		public abstract void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier);

		public event BritezaAccessMethodStateChange StateChanged;

		protected bool ScreenChangeInProgress { get; set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected virtual void OnUpdate()
		{
		}

		protected void MaybeStopFeedback()
		{
			if (State == AccessMethodState.Disabled || State == AccessMethodState.Stopped)
			{
				return;
			}
			_cueService?.StopAccessibilityCues();
		}

		protected bool MaybeStartUpdates()
		{
			if (State == AccessMethodState.Disabled || State == AccessMethodState.Stopped)
			{
				return false;
			}
			// The service is handed this instance's OnUpdate, so a subclass override becomes the
			// update callback.
			_updateService?.Start(OnUpdate);
			return true;
		}

		protected void StopUpdates()
		{
			if (State == AccessMethodState.Disabled || State == AccessMethodState.Stopped)
			{
				return;
			}
			_updateService?.Stop();
		}

		protected IAccessibilitySelectable MaybeFilterAccessibilitySelectable(IAccessibilitySelectable selectable)
		{
			if (selectable == null || ScreenChangeInProgress)
			{
				return null;
			}
			if (selectable.AccessibilityState == AccessibilityState.Inactive)
			{
				return null;
			}
			// A Paused method still offers items whose PauseAccessible is set. For example, Paused
			// with PauseAccessible false yields null, and so does any inactive item or any call
			// made during a screen change.
			if (State == AccessMethodState.Started || (selectable.PauseAccessible && (State == AccessMethodState.Paused)))
			{
				return selectable;
			}
			return null;
		}

		protected void LogTrace(string message)
		{
			_logger?.Trace(_cachedTypeInfo.Name+": "+message);
		}
	}
}
