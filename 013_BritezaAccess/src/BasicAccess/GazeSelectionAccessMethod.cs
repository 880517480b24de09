/*
 * Eye-gaze access: the usable accessible items under the root group become interaction regions
 * registered with the eye-tracker service, each keyed by an id in _screenModel. The service's
 * enter, leave and activate events are mapped back to items through that dictionary. The item
 * under gaze is highlighted with a countdown and is selected either when OnUpdate sees it dwelt on
 * long enough or by a validated press of switch 1, depending on ActivationMethod. Dwell time spent
 * on a region before gaze left is kept in a DwellAccumulator, so coming back resumes rather than
 * restarts the countdown. Screen changes clear the regions, and the model is rebuilt when they
 * end, optionally after DelayAfterPageChange.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Access.BasicAccess
{
	public class GazeSelectionAccessMethod
		: AccessMethodBase, IProactiveAccessMethod
	{
		private readonly IGazeSelectionEyeTrackerService _gazeSelectionEyeTrackerService;
		private readonly DwellAccumulator _dwellAccumulator = new DwellAccumulator();
		private IAccessibilitySelectable _accessibilityItem;
		private int _dwellStartTick;
		/// <summary>
		/// Never reset, so each rebuild hands out fresh ids, and events carrying an id from an
		/// earlier model find no item.
		/// </summary>
		private int _interactorId;
		private int _lastSwitchSelectionTick;
		private int _pageChangeTick;
		private IAccessibilityGroup _rootGroup;
		/// <summary>
		/// While set, OnUpdate does nothing and the regions stay cleared until an end notification
		/// arrives.
		/// </summary>
		private bool _screenChangeInProgress;
		private Dictionary<int, IAccessibilityItem> _screenModel;
		private int _switchPressTick;

		public GazeSelectionAccessMethod(IGazeSelectionEyeTrackerService gazeSelectionEyeTrackerService, IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
			: base(AccessMethodType.GazeSelection, updateService, cueService, logger)
		{
			_gazeSelectionEyeTrackerService = gazeSelectionEyeTrackerService ?? throw new ArgumentNullException(nameof(updateService), @"Attempt to create an access method with an invalid IGazeSelectionEyeTrackerService.");
			// Handlers are attached for the object's lifetime and removed in Dispose.
			_gazeSelectionEyeTrackerService.OnInteractionRegionEnter += OnInteractionRegionEnter;
			_gazeSelectionEyeTrackerService.OnInteractionRegionLeave += OnInteractionRegionLeave;
			_gazeSelectionEyeTrackerService.OnInteractionRegionActivate += OnInteractionRegionActivate;
		}

		public bool UseAudioFeedback { get; set; }

		public bool PreventReselection { get; set; }

		public int SwitchPressDuration { get; set; }

		public int SwitchRepeatDuration { get; set; }

		public int DelayAfterPageChange { get; set; }

		public int DwellDuration { get; set; }

		public GazeSelectionActivationMethod ActivationMethod { get; set; }

		private bool IsActive
		{
			get { return (State == AccessMethodState.Started) || (State == AccessMethodState.Paused); }
		}


		public void SetRootGroup(IAccessibilityGroup rootGroup)
		{
			// The group is rebuilt at once only while Started or Paused; otherwise the next Start
			// or Pause builds from it.
			_rootGroup = rootGroup;
			if (IsActive)
			{
				RebuildScreenModel();
			}
		}

		public override void Start()
		{
			LogTrace($@"Start");
			State = AccessMethodState.Started;
			// State is set before the rebuild because GenerateAccessibilityModel filters items by
			// the current state, and before MaybeStartUpdates, which does nothing while Stopped.
			ClearScreenModel(); RebuildScreenModel();
			MaybeStartUpdates();
			LogTrace(@"Gaze access started");
		}

		public override void Pause()
		{
			LogTrace($@"Pause");
			State = AccessMethodState.Paused;
			ClearScreenModel(); RebuildScreenModel();
			MaybeStartUpdates();
			LogTrace(@"Gaze access paused");
		}

		public override void Stop()
		{
			LogTrace($@"Stop");
			// Updates are stopped before Stopped is set, since StopUpdates does nothing once
			// stopped.
			StopUpdates();
			ClearScreenModel();
			State = AccessMethodState.Stopped;
			LogTrace(@"Gaze access stopped.");
		}

		public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
		{
			if (!IsActive)
			{
				return;
			}
			// A start flag clears all regions so gaze cannot select items while the screen
			// changes; end flags, or ButtonAccessibilityChanged, rebuild them.
			if (!_screenChangeInProgress)
			{
				if (notification.HasFlag(ScreenModelNotification.AccessibleModalOpening) ||
					notification.HasFlag(ScreenModelNotification.AccessibleModalClosing) ||
					notification.HasFlag(ScreenModelNotification.PageChangeStarted) ||
					notification.HasFlag(ScreenModelNotification.RotationStarted) ||
					notification.HasFlag(ScreenModelNotification.SizingStarted) ||
					notification.HasFlag(ScreenModelNotification.ModeChangeStarted) ||
					notification.HasFlag(ScreenModelNotification.ScrollStarted))
				{
					if (UseAudioFeedback)
					{
						MaybeStopFeedback();
					}
					_screenChangeInProgress = true;
					ClearScreenModel();
					return;
				}
			}
			if (notification.HasFlag(ScreenModelNotification.AccessibleModalOpened) ||
				notification.HasFlag(ScreenModelNotification.AccessibleModalClosed) ||
				notification.HasFlag(ScreenModelNotification.PageChangeEnded) ||
				notification.HasFlag(ScreenModelNotification.RotationEnded) ||
				notification.HasFlag(ScreenModelNotification.SizingEnded) ||
				notification.HasFlag(ScreenModelNotification.ModeChangeEnded) ||
				notification.HasFlag(ScreenModelNotification.ScrollEnded) ||
				notification.HasFlag(ScreenModelNotification.ButtonAccessibilityChanged))
			{
				_screenChangeInProgress = false;
				// After a page change with DelayAfterPageChange above 0, the rebuild is deferred
				// to OnUpdate. Otherwise it happens now, and a notification that is exactly
				// ButtonAccessibilityChanged first clears the old model.
				if (notification.HasFlag(ScreenModelNotification.PageChangeEnded) && DelayAfterPageChange > 0)
				{
					_pageChangeTick = Environment.TickCount;
				}
				else
				{
					if (notification == ScreenModelNotification.ButtonAccessibilityChanged)
					{
						ClearScreenModel();
					}
					RebuildScreenModel();
				}
			}
		}

		public override void OnSwitchEvent(SwitchInfo switchInfo)
		{
			// Only switch 1 counts, and only while active with switch activation.
			if (switchInfo.Id != 1 || !IsActive || ActivationMethod != GazeSelectionActivationMethod.Switch)
			{
				return;
			}
			int curTick = Environment.TickCount;
			// Presses within SwitchRepeatDuration of the last selection are ignored. Example:
			// SwitchRepeatDuration 1000 and a selection at 5000 ms, so a press at 5600 ms is
			// dropped.
			if (_lastSwitchSelectionTick != 0 && curTick - _lastSwitchSelectionTick < SwitchRepeatDuration)
			{
				return;
			}
			// With a press duration, a press only starts a timer, a release clears it, and
			// OnUpdate selects once the switch is held longer than SwitchPressDuration. Without
			// one, a press selects immediately and releases are ignored.
			if (SwitchPressDuration > 0)
			{
				_switchPressTick = (switchInfo.Pressed ? curTick : 0);
			}
			else
			{
				if (!switchInfo.Pressed)
				{
					return;
				}
				OnValidatedSwitchEvent();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Removing the handlers stops the tracker service's events from holding and calling
			// this object.
			if (disposing)
			{
				_gazeSelectionEyeTrackerService.OnInteractionRegionEnter -= OnInteractionRegionEnter;
				_gazeSelectionEyeTrackerService.OnInteractionRegionLeave -= OnInteractionRegionLeave;
				_gazeSelectionEyeTrackerService.OnInteractionRegionActivate -= OnInteractionRegionActivate;
			}
			base.Dispose(disposing);
		}

		protected override void OnUpdate()
		{
			if (!IsActive || _screenChangeInProgress)
			{
				return;
			}
			int curTick = Environment.TickCount;
			// A switch held past SwitchPressDuration selects; in that pass the page-change and
			// dwell checks wait for the next update.
			if (_switchPressTick != 0 && curTick - _switchPressTick > SwitchPressDuration)
			{
				OnValidatedSwitchEvent();
			}
			else
			{
				// Deferred page-change rebuild. Example: DelayAfterPageChange 500, so the first
				// update more than 500 ms after PageChangeEnded rebuilds the regions.
				if (_pageChangeTick != 0 && curTick - _pageChangeTick > DelayAfterPageChange)
				{
					_pageChangeTick = 0;
					RebuildScreenModel();
				}
				if (_accessibilityItem != null && ActivationMethod == GazeSelectionActivationMethod.Dwell)
				{
					// The item's CustomDwellTime applies when the item is an
					// IGazeSelectionAccessibilitySelectable; when that yields null, DwellDuration
					// is used.
					int dwellTime = (_accessibilityItem as IGazeSelectionAccessibilitySelectable)?.CustomDwellTime ?? DwellDuration;
					if (curTick - _dwellStartTick >= dwellTime)
					{
						var itemToSelect = _accessibilityItem;
						// On completion the countdown highlight restarts at full length. With
						// PreventReselection the item is unhighlighted and dropped, so gaze must
						// leave and re-enter; otherwise the timer restarts and continued gaze
						// selects it again after another full dwell.
						itemToSelect.AccessibilityHighlight(new HighlightInfo(PreventReselection ? HighlightState.None : HighlightState.Secondary, HighlightOptions.None, new HighlightTiming(dwellTime, dwellTime)));
						_dwellAccumulator.Clear();
						_dwellStartTick = PreventReselection ? 0 : curTick;
						_accessibilityItem = PreventReselection ? null : itemToSelect;
						// The completion callback feeds AccessibleItemSelected back through
						// OnScreenModelNotification.
						itemToSelect?.AccessibilitySelect(false, () =>
						{
							OnScreenModelNotification(ScreenModelNotification.AccessibleItemSelected, itemToSelect);
						});
					}
				}
			}
		}

		private void OnValidatedSwitchEvent()
		{
			// Clears the pending press and records the time used by the repeat check; with no item
			// under gaze nothing is selected.
			_switchPressTick = 0;
			_lastSwitchSelectionTick = Environment.TickCount;
			_accessibilityItem?.AccessibilitySelect(true, () =>
			{
				OnScreenModelNotification(ScreenModelNotification.AccessibleItemSelected, _accessibilityItem);
			});
		}

		private void ClearScreenModel()
		{
			// Drops every region and all dwell progress; AccessibilityItemFromRegion then returns
			// null until the next rebuild.
			_dwellAccumulator.Clear();
			_gazeSelectionEyeTrackerService.ClearAllInteractionRegions();
			_accessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
			_accessibilityItem = null;
			_screenModel = null;
			_dwellStartTick = 0;
		}

		private void RebuildScreenModel()
		{
			var accessibilityModel = GenerateAccessibilityModel();

			var regions = new List<GazeSelectionInteractionRegion>();
			// Each item gets a new region id carrying its bounds and custom dwell time (0 when
			// none), and the dictionary maps that id back to the item.
			_screenModel = new Dictionary<int, IAccessibilityItem>();
			foreach (var item in accessibilityModel)
			{
				int customDwellTime = (item as IGazeSelectionAccessibilitySelectable)?.CustomDwellTime ?? 0;
				regions.Add(new GazeSelectionInteractionRegion { Id = _interactorId, Name = item.ToString(), Rect = item.AccessibilityBounds, CustomDwellTime = customDwellTime });
				_screenModel[_interactorId] = item;
				_interactorId++;
			}

			// Gaze state resets because the old regions' ids no longer map to anything.
			_accessibilityItem = null;
			_dwellStartTick = 0;
			_dwellAccumulator.Clear();
			_gazeSelectionEyeTrackerService.SetInteractionRegions(regions.ToArray());
		}

		private List<IAccessibilityItem> GenerateAccessibilityModel()
		{
			var accessibilityModel = new List<IAccessibilityItem>();
			// With no root group the model is cleared, and the caller registers an empty region
			// list.
			if (_rootGroup == null)
			{
				ClearScreenModel();
				return accessibilityModel;
			}

			_rootGroup.BuildAccessibilityModel(accessibilityModel, false);
			// Drops inactive items, items with zero or negative width or height, and, while
			// Paused, items not marked PauseAccessible. Items that are not
			// IAccessibilitySelectable count as not PauseAccessible.
			accessibilityModel.RemoveAll(item =>
			{
				if (item.AccessibilityState == AccessibilityState.Inactive)
				{
					return true;
				}
				if (item.AccessibilityBounds.Width < double.Epsilon || item.AccessibilityBounds.Height < double.Epsilon)
				{
					return true;
				}
				bool pauseAccessible = (item as IAccessibilitySelectable)?.PauseAccessible ?? false;
				if (!(State == AccessMethodState.Started || (State == AccessMethodState.Paused && pauseAccessible)))
				{
					return true;
				}
				return false;
			});
			return accessibilityModel;
		}

		private void OnInteractionRegionEnter(object sender, GazeSelectionRegionEventArgs e)
		{
			var item = AccessibilityItemFromRegion(e);
			// WeightOnly items act like empty space for enter and leave.
			if (item is IGazeSelectionAccessibilitySelectable selectable && selectable.WeightOnly == true)
			{
				item = null;
			}

			// An unmapped or WeightOnly region clears the gazed item and cancels a pending switch
			// press.
			if (item == null)
			{
				_accessibilityItem = null;
				_switchPressTick = 0;
			}
			else
			{
				_accessibilityItem = item as IAccessibilitySelectable;
				bool pauseAccessible = (_accessibilityItem?.PauseAccessible == true);
				bool playSound = UseAudioFeedback && (State == AccessMethodState.Started || (State == AccessMethodState.Paused && pauseAccessible));
				// Resuming dwell: with DwellDuration 1000 and 400 ms accumulated on this region,
				// the highlight shows 600 of 1000 ms left. The dwell start is backdated by 400 ms,
				// so OnUpdate selects after 600 more.
				int accumulatedDwellTime = (int)Math.Round(_dwellAccumulator.GetAccumulatedDwellTimeInMilliseconds(e.Id));
				int dwellTime = (_accessibilityItem as IGazeSelectionAccessibilitySelectable)?.CustomDwellTime ?? DwellDuration;
				item.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary, HighlightOptions.None, new HighlightTiming(dwellTime - accumulatedDwellTime, dwellTime)));
				if (playSound)
				{
					item.PlayAccessibilityCue(AccessibilityCueOptions.Descriptive);
				}
				// The dwell start is only set for dwell activation; with switch activation
				// OnUpdate's dwell check is not used.
				if (ActivationMethod == GazeSelectionActivationMethod.Dwell)
				{
					_dwellStartTick = Environment.TickCount - accumulatedDwellTime;
				}
			}
		}

		private void OnInteractionRegionLeave(object sender, GazeSelectionRegionEventArgs e)
		{
			var item = AccessibilityItemFromRegion(e);
			if (item is IGazeSelectionAccessibilitySelectable selectable && selectable.WeightOnly == true)
			{
				item = null;
			}

			item?.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
			_accessibilityItem = null;
			_switchPressTick = 0;
			// The dwell so far is converted to a UTC start time because the accumulator takes a
			// DateTime; it is stored under the region id so re-entering resumes.
			var elapsed = new TimeSpan(0, 0, 0, 0, Environment.TickCount - _dwellStartTick);
			var utcDwellStart = DateTime.UtcNow.Subtract(elapsed);
			_dwellAccumulator.UpdateDwellTime(e.Id, utcDwellStart);
			_dwellStartTick = 0;
			if (UseAudioFeedback)
			{
				MaybeStopFeedback();
			}
		}

		private void OnInteractionRegionActivate(object sender, GazeSelectionRegionEventArgs e)
		{
			var item = AccessibilityItemFromRegion(e);
			// Activation by the tracker selects at once, with the same reselection handling as a
			// completed dwell; non-selectable items are ignored.
			if (!(item is IAccessibilitySelectable selectable))
			{
				return;
			}

			if (PreventReselection)
			{
				selectable.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
			}
			_dwellAccumulator.Clear();
			_dwellStartTick = PreventReselection ? 0 : Environment.TickCount;
			_accessibilityItem = PreventReselection ? null : selectable;
			selectable.AccessibilitySelect(true, () =>
			{
				OnScreenModelNotification(ScreenModelNotification.AccessibleItemSelected, selectable);
			});
		}

		private IAccessibilityItem AccessibilityItemFromRegion(GazeSelectionRegionEventArgs e)
		{
			// Returns null while no model exists (during a screen change or when stopped) or for
			// an id not in the current model.
			if (_screenModel == null)
			{
				return null;
			}
			_screenModel.TryGetValue(e.Id, out IAccessibilityItem item);
			return item;
		}
	}
}
