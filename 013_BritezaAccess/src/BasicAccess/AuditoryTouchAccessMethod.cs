/*
 * Touch access with spoken feedback: a finger pressed or moved over an item highlights it and
 * plays a cue, and lifting it selects the item once it is ready. Readiness comes at once when
 * HoldTime is 0; otherwise it comes when OnUpdate sees the finger held for HoldTime. ReleaseTime
 * gives a window to lift and press again without losing hold progress, and DelayTime blocks input
 * after a selection. With RequireTwoSelections the first release only primes the item, and a
 * second release on it selects. Timing fields store Environment.TickCount with 0 meaning unset;
 * SoftCancel resets the current gesture, while Cancel also drops priming and the delay.
 */
using System;

namespace Briteza.Access.BasicAccess
{
	public class AuditoryTouchAccessMethod
		: AccessMethodBase, IReactiveAccessMethod
	{
		private IAccessibilitySelectable _accessibilityItem;
		private int _delayTick;
		/// <summary>
		/// Item the finger slid off and when, kept so OnUpdate can play the exit-boundary cue 250
		/// ms later.
		/// </summary>
		private IAccessibilitySelectable _exitAccessibilityItem;
		private int _exitItemTick;
		private bool _isPressed;
		private int _pressTick;
		private IAccessibilitySelectable _primedAccessibilityItem;
		private bool _readyToSelect;
		private int _releaseTick;

		public AuditoryTouchAccessMethod(IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
			: base(AccessMethodType.AuditoryTouch, updateService, cueService, logger)
		{
		}

		public int HoldTime { get; set; }

		public int ReleaseTime { get; set; }

		public int DelayTime { get; set; }

		public bool RequireTwoSelections { get; set; }

		public bool UseBoundaryFeedbackSound { get; set; }

		private bool DelayInEffect
		{
			get { return (_delayTick != 0); }
		}

		public override void Start()
		{
			// State is set first so that Cancel's feedback stop and MaybeStartUpdates are not
			// skipped by the base-class Disabled/Stopped guard.
			State = AccessMethodState.Started;
			Cancel();
			MaybeStartUpdates();
		}

		public override void Pause()
		{
			State = AccessMethodState.Paused;
			Cancel();
			MaybeStartUpdates();
		}

		public override void Stop()
		{
			// Cancel and StopUpdates run before Stopped is set, because MaybeStopFeedback and
			// StopUpdates do nothing once stopped.
			Cancel();
			StopUpdates();
			State = AccessMethodState.Stopped;
		}

		public override void OnSwitchEvent(SwitchInfo switchInfo)
		{
		}

		public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
		{
			if (State != AccessMethodState.Started && State != AccessMethodState.Paused)
			{
				return;
			}
			// Start flags are only checked outside a screen change; while one runs, presses are
			// filtered out, and an end flag in any later notification lets input through again.
			if (!ScreenChangeInProgress)
			{
				if (notification.HasFlag(ScreenModelNotification.AccessibleModalOpening) ||
					notification.HasFlag(ScreenModelNotification.AccessibleModalClosing) ||
					notification.HasFlag(ScreenModelNotification.PageChangeStarted) ||
					notification.HasFlag(ScreenModelNotification.RotationStarted) ||
					notification.HasFlag(ScreenModelNotification.SizingStarted) ||
					notification.HasFlag(ScreenModelNotification.ModeChangeStarted) ||
					notification.HasFlag(ScreenModelNotification.ScrollStarted))
				{
					SoftCancel();
					ScreenChangeInProgress = true;
					return;
				}
			}
			if (notification.HasFlag(ScreenModelNotification.AccessibleModalOpened) ||
				notification.HasFlag(ScreenModelNotification.AccessibleModalClosed) ||
				notification.HasFlag(ScreenModelNotification.PageChangeEnded) ||
				notification.HasFlag(ScreenModelNotification.RotationEnded) ||
				notification.HasFlag(ScreenModelNotification.SizingEnded) ||
				notification.HasFlag(ScreenModelNotification.ModeChangeEnded) ||
				notification.HasFlag(ScreenModelNotification.ScrollEnded))
			{
				ScreenChangeInProgress = false;
			}
		}

		public void Move(IAccessibilitySelectable selectable)
		{
			// Sliding only matters during a press. Leaving all items schedules the exit cue,
			// entering another item cancels it and starts a fresh press there, and staying on the
			// same item changes nothing.
			if (!_isPressed)
			{
				return;
			}
			selectable = MaybeFilterAccessibilitySelectable(selectable);
			if (selectable == null && _accessibilityItem == null)
			{
				return;
			}
			if (selectable == null && _accessibilityItem != null)
			{
				_exitItemTick = Environment.TickCount;
				_exitAccessibilityItem = _accessibilityItem;
				SoftCancel();
			}
			else if (!ReferenceEquals(selectable, _accessibilityItem))
			{
				_exitItemTick = 0;
				_exitAccessibilityItem = null;
				SoftCancel();
				Press(selectable);
			}
		}

		public void Press(IAccessibilitySelectable selectable)
		{
			selectable = MaybeFilterAccessibilitySelectable(selectable);
			_isPressed = true;
			// A different item, or null, drops the old highlight first. SoftCancel is skipped for
			// the same item so that a re-press during the release window keeps its hold progress.
			if (!ReferenceEquals(selectable, _accessibilityItem))
			{
				SoftCancel();
			}
			_accessibilityItem = selectable;
			if (_accessibilityItem == null)
			{
				return;
			}
			// During the post-selection delay the item is remembered but not highlighted; OnUpdate
			// re-runs Press once the delay ends if the finger is still down.
			if (DelayInEffect)
			{
				return;
			}
			AccessibilityCueOptions soundOptions = AccessibilityCueOptions.None;
			if (!RequireTwoSelections)
			{
				soundOptions = AccessibilityCueOptions.Descriptive;
			}
			if (UseBoundaryFeedbackSound)
			{
				// The entrance cue is skipped for the item already primed, so returning to it for
				// the second selection plays no boundary sound.
				if (_primedAccessibilityItem == null || !ReferenceEquals(_primedAccessibilityItem, _accessibilityItem))
				{
					soundOptions |= AccessibilityCueOptions.EntranceBoundary;
				}
			}
			// Three cases. A fresh hold starts the timer with a secondary highlight. A re-press
			// inside the release window clears the window and restores the primary highlight if
			// the hold already completed. With HoldTime 0 the item is ready at once. Example:
			// HoldTime 500 and a press at 1000 ms, so OnUpdate marks the item ready at 1500 ms.
			if (HoldTime > 0 && _releaseTick == 0)
			{
				_pressTick = Environment.TickCount;
				_accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Secondary));
				if (soundOptions != AccessibilityCueOptions.None)
				{
					_accessibilityItem.PlayAccessibilityCue(soundOptions);
				}
			}
			else if (HoldTime > 0 && _releaseTick != 0)
			{
				_releaseTick = 0;
				if (_readyToSelect)
				{
					_accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
				}
			}
			else
			{
				_readyToSelect = true;
				_accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
				if (soundOptions != AccessibilityCueOptions.None)
				{
					_accessibilityItem.PlayAccessibilityCue(soundOptions);
				}
			}
		}

		public void Release(IAccessibilitySelectable selectable)
		{
			selectable = MaybeFilterAccessibilitySelectable(selectable);
			_isPressed = false;
			_exitItemTick = 0;
			_exitAccessibilityItem = null;
			// Lifting over another item, or during the delay, abandons the gesture without
			// selecting.
			if (DelayInEffect || !ReferenceEquals(selectable, _accessibilityItem))
			{
				SoftCancel();
				return;
			}
			if (_readyToSelect)
			{
				if (RequireTwoSelections)
				{
					// The first release on an item primes it and unhighlights any earlier primed
					// item; a release on the item already primed is the second selection and
					// selects it.
					if (_primedAccessibilityItem == null || !ReferenceEquals(_primedAccessibilityItem, _accessibilityItem))
					{
						_primedAccessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
						_primedAccessibilityItem = _accessibilityItem;
						_primedAccessibilityItem?.PlayAccessibilityCue(AccessibilityCueOptions.Descriptive);
					}
					else
					{
						_primedAccessibilityItem = null;
						MaybeStopFeedback();
						_accessibilityItem?.AccessibilitySelect(false);
					}
				}
				else
				{
					_primedAccessibilityItem = null;
					MaybeStopFeedback();
					_accessibilityItem?.AccessibilitySelect(false);
				}
				// SoftCancel leaves the item with the Primed highlight if it was just primed, else
				// with no highlight.
				SoftCancel();
				if (DelayTime > 0)
				{
					_delayTick = Environment.TickCount;
				}
			}
			else if (ReleaseTime > 0)
			{
				_releaseTick = Environment.TickCount;
			}
			else
			{
				SoftCancel();
			}
		}

		/// <summary>
		/// Full reset used by Start, Pause and Stop: unlike SoftCancel it also ends the delay, the
		/// pending exit cue and any priming.
		/// </summary>
		public void Cancel()
		{
			MaybeStopFeedback();
			_isPressed = false;
			_delayTick = 0;
			_exitItemTick = 0;
			_exitAccessibilityItem = null;
			_primedAccessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
			_primedAccessibilityItem = null;
			SoftCancel();
		}

		protected override void OnUpdate()
		{
			int curTick = Environment.TickCount;
			// The exit cue plays only if no Move or Release cleared the exit record within 250 ms,
			// so brief gaps between adjacent items stay silent.
			if (_exitItemTick != 0 && curTick - _exitItemTick >= 250)
			{
				if (UseBoundaryFeedbackSound)
				{
					_exitAccessibilityItem?.PlayAccessibilityCue(AccessibilityCueOptions.ExitBoundary);
				}
				_exitItemTick = 0;
				_exitAccessibilityItem = null;
			}
			// While the delay runs, the hold and release timers are not checked; when it expires,
			// a finger still on an item gets a normal Press.
			if (_delayTick != 0)
			{
				if (curTick - _delayTick < DelayTime)
				{
					return;
				}
				_delayTick = 0;
				if (_accessibilityItem != null && _isPressed)
				{
					Press(_accessibilityItem);
					return;
				}
			}
			else
			{
				// An expired release window drops the gesture. Example: ReleaseTime 300, lift at
				// 2000 ms, and no new press by 2300 ms, so SoftCancel runs.
				if (_releaseTick != 0 && curTick - _releaseTick >= ReleaseTime)
				{
					SoftCancel();
					return;
				}
				if (!_readyToSelect && (curTick - _pressTick >= HoldTime))
				{
					_readyToSelect = true;
					// The primary highlight waits while the finger is lifted; Press shows it if
					// the finger returns within the window.
					if (_releaseTick == 0)
					{
						_accessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
					}
				}
			}
		}

		/// <summary>
		/// Resets only the current press: the primed item and the delay survive.
		/// </summary>
		private void SoftCancel()
		{
			_readyToSelect = false;
			_pressTick = 0;
			_releaseTick = 0;
			_accessibilityItem?.AccessibilityHighlight(new HighlightInfo(!ReferenceEquals(_accessibilityItem, _primedAccessibilityItem) ? HighlightState.None : HighlightState.Primed));
			_accessibilityItem = null;
		}
	}
}
