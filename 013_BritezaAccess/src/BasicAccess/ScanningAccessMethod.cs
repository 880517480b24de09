using System;
using System.Collections.Generic;
using System.Linq;
using Environment = System.Environment;

namespace Briteza.Access.BasicAccess
{
    /// <summary>
    /// An implementation of <see cref="AccessMethodBase"/> that supports basing accessibility on scanning of the
    /// application's accessible screen model(s).
    /// </summary>
    public class ScanningAccessMethod : AccessMethodBase, IProactiveAccessMethod
    {
        /// <summary>
        /// RangeStart 0 and RangeEnd 1 make the row or column band span the seed's full height or
        /// width.
        /// </summary>
        private const float RangeStart = 0f;                // start of each scanned chainItem for matching purposes
        private const float RangeEnd = 1f;                  // end of each scanned chain item for matching purposes
        /// <summary>
        /// Used by the sort comparers: positions within 2 units count as the same row or column.
        /// </summary>
        private const double SortingEpsilon = 2d;           // how close non-custom objects must be to count as in same row/column

        private readonly Dictionary<int, SwitchState> _switchPressTicks;
        private readonly Stack<ScanStateItem> _stateStack;
        private readonly Dictionary<IAccessibilityItem, HighlightInfo> _currentHighlights;
        private readonly Dictionary<IAccessibilityItem, HighlightInfo> _pendingHighlights;

        private int _audioCuePlayingCount;
        private bool _autoDiveInProgress;
        private int _curChainIndex;
        private int _curChainItemIndex;
        private int _curChainItemPass;
        private int _curChainPass;
        private IAccessibilityGroup _curGroup;
        private IAccessibilityItem _curScanItem;
        private int _dwellStartTick;
        private bool _eatNextSwitchRelease;
        private ScanPattern _effectivePattern;
        private int _focusedSwitch;
        private int _lastAutoScanTick;
        private int _lastSwitchReleaseTick;
        private ScreenModelNotification _notifications;
        private bool _restoredScanAfterRebuild;
        private IAccessibilityGroup _rootGroup;
        private IAccessibilityItem[,] _scanModel;
        private ScanState _scanState;
        private int _transitionStartTick;
        private bool _updaterStarted;
        private bool _waitingOnSwitch;

        /// <summary>
        /// Construct an instance of this object, given an implementer of <see cref="IBritezaAccessUpdateService"/>.
        /// </summary>
        /// <param name="updateService">Implementer of <see cref="IBritezaAccessUpdateService"/>.</param>
        /// <param name="cueService">Implementer of <see cref="IBritezaAccessibilityCueService"/>.</param>
        /// <param name="logger">Optional logger.</param>
        public ScanningAccessMethod(IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
            : base(AccessMethodType.Scanning, updateService, cueService, logger)
        {
            ScanType = Access.BasicAccess.ScanType.AutoScan;
            AutoScanInterval = 1000;
            AutoScanTransitionInterval = 300;
            Pattern = ScanPattern.RowColumn;
            AutoScanUseTransitionIntervalAfterScreenChange = false;
            AutoScanAfterSelection = true;
            AutoScanAfterPageChange = true;
            AutoScanAfterSpeaking = Access.BasicAccess.AutoScanAfterSpeaking.Immediate;
            InverseInterval = 1000;
            NumPasses = 2;
            PostPassAction = ScanPostPassAction.Reset;
            _switchPressTicks = new Dictionary<int, SwitchState>();
            _stateStack = new Stack<ScanStateItem>();
            _currentHighlights = new Dictionary<IAccessibilityItem, HighlightInfo>();
            _pendingHighlights = new Dictionary<IAccessibilityItem, HighlightInfo>();
            // ScanType is set before Reset, because Reset derives the dwell wait flag from it.
            Reset();
        }

        /// <summary>AutoScan only: time (in ms) between automatic scan steps.</summary>
        public int AutoScanInterval { get; set; }

        /// <summary>
        /// On scan state transitions, either the time that must elapse or the number of scan steps that must
        /// occur between entry of a new state and when actual scanning begins.
        /// </summary>
        public int AutoScanTransitionInterval { get; set; }

        /// <summary>
        /// Determines whether the time that must elapse (if true) or the number of scan steps that must
        /// occur (if false) for a scan transition after a screen change.
        /// </summary>
        public bool AutoScanUseTransitionIntervalAfterScreenChange { get; set; }

        /// <summary>AutoScan only: determines whether scan resumes after a selection (if true) or
        /// requires a switch event to resume (if false).</summary>
        public bool AutoScanAfterSelection { get; set; }

        /// <summary>AutoScan only: determines whether scan resumes after a page change (if true) or
        /// requires a switch event to resume (if false).</summary>
        public bool AutoScanAfterPageChange { get; set; }

        /// <summary>AutoScan only: determines how scanning should work (if at all) after speaking occurs.</summary>
        public AutoScanAfterSpeaking AutoScanAfterSpeaking { get; set; }

        /// <summary>
        /// AutoScan only: determines whether the complete cue of a highlighted item should be spoken (if true) or
        /// just the description (if false).
        /// </summary>
        public bool AutoScanSpeakFullCue { get; set; }

        /// <summary>
        /// The number of passes through the scan model before either stopping (if <see cref="PostPassAction"/> is
        /// <see cref="ScanPostPassAction.Stop"/>) or resetting (if <see cref="PostPassAction"/> is
        /// <see cref="ScanPostPassAction.Reset"/>).</summary>
        /// <remarks>Set to zero for scanning to continue indefinitely.
        /// Set to one for full stop after one pass or full reset after each pass.</remarks>
        public int NumPasses { get; set; }

        /// <summary>Number of milliseconds a switch must be held before it pertains to scanning.</summary>
        public int SwitchHoldTime { get; set; }

        /// <summary>Number of milliseconds that must pass after a switch release before subsequent presses
        /// pertain to scanning.</summary>
        public int SwitchReleaseTime { get; set; }

        /// <summary>One switch modes only: the number of milliseconds between advancing from an item
        /// and latching a selection.</summary>
        public int OneSwitchPauseTime { get; set; }

        /// <summary>Inverse only: gets or sets the number of milliseconds between scan steps.</summary>
        public int InverseInterval { get; set; }

        /// <summary>
        /// Inverse only: determines whether the complete cue of a highlighted item should be spoken (if true)
        /// or just the description (if false).
        /// </summary>
        public bool InverseSpeakFullCue { get; set; }

        /// <summary>For scan models with at least two entries per chain, gets or sets the post-pass action.</summary>
        public ScanPostPassAction PostPassAction { get; set; }

        /// <summary>Gets or sets the scan pattern.</summary>
        public ScanPattern Pattern { get; set; }

        /// <summary>Gets or sets the scan type.</summary>
        public ScanType ScanType { get; set; }

        /// <summary>
        /// Determines if scanning substructures of cascading group.subelements is enabled/supported.
        /// </summary>
        public bool GroupScan { get; set; }

        /// <summary>
        /// Determines whether to scan from the last selected item after a screen update (if true) or to rebuild
        /// the scan from the beginning of the group (if false).
        /// </summary>
        public bool ScanFromLastSelection { get; set; }

        /// <summary>Determines whether audio feedback occurs related to highlighting.</summary>
        public bool UseAudioFeedback { get; set; }

        /// <summary>
        /// Gets or sets the object that knows how to highlight and select the menu items.
        /// </summary>
        public IScanMenuDelegate ScanMenuDelegate { get; set; }

        /// <summary>
        /// A read-only value that provides the effective switch hold time (which includes one-switch teaching mode)
        /// </summary>
        private int EffectiveSwitchHoldTime => SwitchHoldTime + (ScanType == Access.BasicAccess.ScanType.OneSwitch ? OneSwitchPauseTime : 0);

        /// <summary>
        /// A read-only value indicating whether the scan should be 'live'.
        /// </summary>
        private bool IsActive => State == AccessMethodState.Started || State == AccessMethodState.Paused;

        /// <summary>
        /// Allows for the root scan group to be redefined after creation.
        /// </summary>
        public void SetRootGroup(IAccessibilityGroup rootGroup)
        {
            // Replacing the root discards the scan position. A running scan restarts on the new
            // root immediately.
            _rootGroup = rootGroup;
            Reset();
            if (State == AccessMethodState.Started)
            {
                MoveScanNext(true, true, AutoScanUseTransitionIntervalAfterScreenChange);
                MaybeStartUpdater();
            }
        }

        /// <summary>
        /// Event triggered when the number of passed defined by <see cref="NumPasses"/> is reached.
        /// </summary>
        public event EventHandler NumberOfPassesReached;

        /// <inheritdoc />
        /// <summary>
        /// Start or restart the access method.
        /// </summary>
        public override void Start()
        {
            State = AccessMethodState.Started;
            Reset();

            // A null root leaves nothing to scan, so the updater is not started.
            if (_curGroup == null)
            {
                return;
            }

            MoveScanNext(true, true, false);
            MaybeStartUpdater();
        }

        /// <inheritdoc />
        /// <summary>
        /// Pause the access method.
        /// </summary>
        public override void Pause()
        {
            State = AccessMethodState.Paused;
            // Pausing clears highlights but keeps the updater, so held switches can still time out
            // and restart scanning.
            Reset();
            MaybeStartUpdater();
        }

        /// <inheritdoc />
        /// <summary>
        /// Stop the access method
        /// </summary>
        public override void Stop()
        {
            // Updates and cues stop before Stopped is set, since the base stops do nothing once
            // stopped.
            StopUpdater();
            Reset();
            State = AccessMethodState.Stopped;
            // Clearing the focused switch lets the next press be accepted after a restart.
            ClearFocusedSwitch();
        }

        /// <inheritdoc />
        /// <summary>
        /// Entrypoint for a screen model notification indicating that a subit has populated itself.
        /// </summary>
        public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
        {
            if (State != AccessMethodState.Started)
            {
                return;
            }

            // The start of a screen change is acted on only once per change. Scanning is stopped
            // and cleared, and the notification is kept for the matching end event.
            if (!ScreenChangeInProgress && (notification.HasFlag(ScreenModelNotification.AccessibleModalOpening) ||
                    notification.HasFlag(ScreenModelNotification.AccessibleModalClosing) ||
                    notification.HasFlag(ScreenModelNotification.PageChangeStarted) ||
                    notification.HasFlag(ScreenModelNotification.RotationStarted) ||
                    notification.HasFlag(ScreenModelNotification.SizingStarted) ||
                    notification.HasFlag(ScreenModelNotification.ModeChangeStarted) ||
                    notification.HasFlag(ScreenModelNotification.ScrollStarted)))
            {
                if (ScanType == Access.BasicAccess.ScanType.AutoScan)
                {
                    StopUpdater();
                }
                UnHighlightAll(true);
                if (UseAudioFeedback)
                {
                    MaybeStopFeedback();
                }
                ScreenChangeInProgress = true;
                _notifications |= notification;
            }
            else if (notification.HasFlag(ScreenModelNotification.AccessibleModalOpened) ||
                     notification.HasFlag(ScreenModelNotification.AccessibleModalClosed) ||
                     notification.HasFlag(ScreenModelNotification.PageChangeEnded) ||
                     notification.HasFlag(ScreenModelNotification.RotationEnded) ||
                     notification.HasFlag(ScreenModelNotification.SizingEnded) ||
                     notification.HasFlag(ScreenModelNotification.ModeChangeEnded) ||
                     notification.HasFlag(ScreenModelNotification.ScrollEnded))
            {
                // End of a change: the accumulated flags are applied, normally resetting the scan,
                // and scanning restarts on the new screen, with the transition delay if
                // configured.
                _notifications |= notification;
                HandleNotifications();
                ScreenChangeInProgress = false;
                MoveScanNext(true, true, AutoScanUseTransitionIntervalAfterScreenChange);
                if (ScanType == Access.BasicAccess.ScanType.AutoScan)
                {
                    MaybeStartUpdater();
                }
            }
            else if (notification.HasFlag(ScreenModelNotification.SpeechEnded))
            {
                // SpeechEnded is applied at once, so AutoScan can resume after speaking without
                // waiting for another event.
                _notifications |= notification;
                HandleNotifications();
            }
            else
            {
                // Other notifications wait for the next update or switch event to apply them.
                _notifications |= notification;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Entrypoint for a handling a physical switch event.
        /// </summary>
        public override void OnSwitchEvent(SwitchInfo switchInfo)
        {
            // Only switches 1 and 2 exist, and they are handled only while started or paused.
            // Switch 2 is meaningful only in TwoSwitch.
            if (switchInfo.Id > 2 || switchInfo.Id < 1 || !IsActive)
            {
                return;
            }

            if (ScanType != Access.BasicAccess.ScanType.TwoSwitch && switchInfo.Id == 2)
                return;

            // While one switch is held, events from the other switch are ignored until it is
            // released.
            if (_focusedSwitch != 0 && switchInfo.Id != _focusedSwitch)
                return;

            // A release with no switch in focus is dropped, for example one arriving after Stop
            // cleared the focus.
            if (_focusedSwitch == 0 && !switchInfo.Pressed)
                return;

            // Focus follows the held switch and clears on its release.
            _focusedSwitch = switchInfo.Pressed ? switchInfo.Id : 0;

            var tick = Environment.TickCount;
            // Dwell timing: a press stops the dwell countdown (0 means not counting) and a release
            // starts it. OnUpdate selects once the switch has stayed idle for OneSwitchPauseTime.
            if (ScanType == Access.BasicAccess.ScanType.OneSwitchDwell && !_waitingOnSwitch)
                _dwellStartTick = switchInfo.Pressed ? 0 : tick;

            // The release that pairs with an ignored press is ignored too. Its tick is kept, so
            // the release window restarts from here.
            if (_eatNextSwitchRelease && !switchInfo.Pressed)
            {
                _lastSwitchReleaseTick = tick;
                _eatNextSwitchRelease = false;
                return;
            }

            // Press filter: a press arriving less than SwitchReleaseTime after the last release is
            // ignored along with its release, and any pending hold timers are dropped.
            if (SwitchReleaseTime > 0)
            {
                var last = _lastSwitchReleaseTick;
                // A press zeroes the stored tick, so the check measures only the gap from the last
                // release to the next press.
                _lastSwitchReleaseTick = switchInfo.Pressed ? 0 : tick;
                if (tick - last < SwitchReleaseTime)
                {
                    _eatNextSwitchRelease = true;
                    _switchPressTicks.Clear();
                    return;
                }
            }

            if (ScanType == Access.BasicAccess.ScanType.Inverse)
            {
                if (switchInfo.Pressed)
                {
                    // Inverse: holding the switch runs the stepper, which must be forced because
                    // Inverse is not among the types MaybeStartUpdater starts on its own.
                    // Releasing selects the highlighted item and stops stepping.
                    MaybeStartUpdater(true);
                }
                else
                {
                    OnValidatedSwitchEvent(GetSwitchAction(switchInfo));
                    StopUpdater();
                }
            }
            else if (EffectiveSwitchHoldTime > 0)
            {
                if (switchInfo.Pressed)
                {
                    _switchPressTicks[switchInfo.Id] = new SwitchState(switchInfo, tick);
                }
                else
                {
                    if (ScanType == Access.BasicAccess.ScanType.OneSwitch)
                    {
                        // OneSwitch: a release after more than SwitchHoldTime, but before OnUpdate
                        // fired Select, counts as Advance. For example, with SwitchHoldTime 100
                        // and OneSwitchPauseTime 500, a 300 ms hold advances on release and a hold
                        // over 600 ms selects.
                        if (_switchPressTicks.TryGetValue(switchInfo.Id, out var state)
                            && tick - state.SwitchPressTick > SwitchHoldTime)
                        {
                            OnValidatedSwitchEvent(GetSwitchAction(switchInfo));
                        }
                    }
                    else if (ScanType == Access.BasicAccess.ScanType.AutoScan)
                    {
                        // In AutoScan, releasing the switch restarts the interval, so the next
                        // automatic step is a full interval away.
                        _lastAutoScanTick = tick;
                    }
                    _switchPressTicks.Remove(switchInfo.Id);
                }
            }
            else
            {
                OnValidatedSwitchEvent(GetSwitchAction(switchInfo));
            }
        }

        /// <summary>
        /// Get the <see cref="SwitchAction"/>, given a <see cref="SwitchInfo"/> object.
        /// </summary>
        private SwitchAction GetSwitchAction(SwitchInfo switchInfo)
        {
            // Maps events per type. AutoScan press selects; TwoSwitch press advances on switch 1
            // and selects on switch 2. OneSwitch press selects and release advances. Dwell press
            // advances. Inverse release selects. Everything else is None.
            switch (ScanType)
            {
                case Access.BasicAccess.ScanType.AutoScan:
                    if (switchInfo.Pressed)
                    {
                        return SwitchAction.Select;
                    }
                    break;
                case Access.BasicAccess.ScanType.TwoSwitch:
                    if (switchInfo.Pressed)
                    {
                        return switchInfo.Id == 1 ? SwitchAction.Advance : SwitchAction.Select;
                    }
                    break;
                case Access.BasicAccess.ScanType.OneSwitch:
                    return switchInfo.Pressed ? SwitchAction.Select : SwitchAction.Advance;
                case Access.BasicAccess.ScanType.OneSwitchDwell:
                    if (switchInfo.Pressed)
                    {
                        return SwitchAction.Advance;
                    }
                    break;
                case Access.BasicAccess.ScanType.Inverse:
                    if (!switchInfo.Pressed)
                    {
                        return SwitchAction.Select;
                    }
                    break;
            }
            return SwitchAction.None;
        }

        /// <summary>
        /// Reset the state of this object to where it was when first created.
        /// </summary>
        private void Reset()
        {
            UnHighlightAll(true);
            if (UseAudioFeedback)
            {
                MaybeStopFeedback();
            }
            _curGroup = _rootGroup;
            _curScanItem = null;
            _curChainPass = 0;
            _curChainItemPass = 0;
            // Indices start at -1 so the first scan step lands on index 0.
            _curChainIndex = -1;
            _curChainItemIndex = -1;
            _autoDiveInProgress = false;
            // Dwell scanning does not begin until a switch is used.
            _waitingOnSwitch = ScanType == Access.BasicAccess.ScanType.OneSwitchDwell;
            _stateStack.Clear();
            _scanState = ScanState.Chains;
            // A null model forces a rebuild on the next step or Advance.
            _scanModel = null;
            _notifications = ScreenModelNotification.None;
            _transitionStartTick = 0;
            _dwellStartTick = 0;
        }

        /// <inheritdoc />
        protected override void OnUpdate()
        {
            // OnUpdate also runs while paused, so a held switch can still time out and restart the
            // scan through OnValidatedSwitchEvent.
            if (!IsActive)
            {
                return;
            }

            var tick = Environment.TickCount;
            if (_switchPressTicks.Count > 0)
            {
                // Expired holds are collected first, because removing them inside the foreach
                // would invalidate the dictionary enumerator. The actions run only after their
                // entries are gone.
                var removalList = new List<int>();
                var actionList = new List<SwitchAction>();
                foreach (var switchState in _switchPressTicks)
                {
                    if (tick - switchState.Value.SwitchPressTick > EffectiveSwitchHoldTime)
                    {
                        removalList.Add(switchState.Key);
                        actionList.Add(GetSwitchAction(switchState.Value.SwitchInfo));
                    }
                }

                foreach (var switchId in removalList)
                {
                    _switchPressTicks.Remove(switchId);
                }

                foreach (var switchAction in actionList)
                {
                    OnValidatedSwitchEvent(switchAction);
                }
            }
            else if (ScanType == Access.BasicAccess.ScanType.OneSwitchDwell)
            {
                // Restarting the dwell tick means a further select needs another full idle pause.
                if (OneSwitchPauseTime > 0 && _dwellStartTick != 0 && tick - _dwellStartTick > OneSwitchPauseTime)
                {
                    _dwellStartTick = tick;
                    OnValidatedSwitchEvent(SwitchAction.Select);
                }
            }
            else if (State == AccessMethodState.Started)
            {
                if (ScanType == Access.BasicAccess.ScanType.AutoScan || ScanType == Access.BasicAccess.ScanType.Inverse)
                {
                    // In full-cue mode, stepping waits while a cue plays. PlayCue calls OnUpdate
                    // as soon as the last cue finishes.
                    if (ScanType == Access.BasicAccess.ScanType.AutoScan && AutoScanSpeakFullCue && _audioCuePlayingCount > 0
                        || ScanType == Access.BasicAccess.ScanType.Inverse && InverseSpeakFullCue && _audioCuePlayingCount > 0)
                    {
                        return;
                    }

                    // After a push or pop, the highlight is held for AutoScanTransitionInterval,
                    // and then the normal interval is counted from the end of the transition. For
                    // example, with 300 and 1000 the first step comes about 1300 ms after the
                    // state change.
                    if (ScanType == Access.BasicAccess.ScanType.AutoScan && AutoScanTransitionInterval > 0 && _transitionStartTick != 0)
                    {
                        if (tick - _transitionStartTick >= AutoScanTransitionInterval)
                        {
                            _transitionStartTick = 0;
                            _lastAutoScanTick = tick;
                        }
                        else
                        {
                            return;
                        }
                    }

                    var scanInterval = ScanType == Access.BasicAccess.ScanType.AutoScan ? AutoScanInterval : InverseInterval;
                    if (tick - _lastAutoScanTick < scanInterval)
                    {
                        return;
                    }

                    if (_waitingOnSwitch)
                    {
                        return;
                    }

                    // Pending notifications are applied before stepping, since they may reset or
                    // rebuild the scan model.
                    HandleNotifications();
                    MoveScanNext(true, true);
                }
           }
        }

        /// <summary>
        /// Entrypoint for handling validated physical switch events.
        /// </summary>
        /// <param name="action">Switch-related action to be taken.</param>
        private void OnValidatedSwitchEvent(SwitchAction action)
        {
            if (action == SwitchAction.None)
            {
                return;
            }

            if (State == AccessMethodState.Paused)
            {
                // While paused, any action only restarts scanning and is not used as a selection.
                Start();
                return;
            }

            // When scanning waits on a switch, the first action just resumes the scan and selects
            // nothing.
            if (_waitingOnSwitch)
            {
                HandleNotifications();
                _waitingOnSwitch = false;
                MoveScanNext(true, true);
            }
            else
            {
                // In AutoScan, notifications are applied on the next timer step in OnUpdate
                // instead.
                if (ScanType != Access.BasicAccess.ScanType.AutoScan)
                {
                    HandleNotifications();
                }

                if (action == SwitchAction.Select && _scanModel == null)
                {
                    return;
                }

                switch (action)
                {
                    case SwitchAction.Advance:
                        {
                            if (_scanModel == null)
                            {
                                BuildScanModel(_curGroup);
                                if (_stateStack.Count == 0)
                                {
                                    // Pushes the root entry so later pops always have a state to
                                    // return to. Passing false means a manual advance gets no
                                    // transition delay.
                                    PushState(false);
                                }
                            }

                            MoveScanNext(false, false);
                            break;
                        }
                    case SwitchAction.Select:
                        {
                            var nextState = GetNextState();
                            if (nextState == ScanState.None)
                            {
                                Reset();
                                break;
                            }

                            if (nextState == ScanState.Select)
                            {
                                SelectCurrent();
                            }
                            else
                            {
                                // Records the chain position before entering item scanning, so a
                                // StayInside group can pop back to it.
                                PushState(true);
                                _scanState = nextState;
                                MoveScanNext(true, false);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Logic driving the selection of the next item to highlight in the current scan model.
        /// </summary>
        /// <param name="resetScanTick">
        /// Whether the current count of elapsed time that have transpired since the last scan.
        /// step should be reset to zero (e.g. if the call to this function happens during a manual
        /// advance to that step).</param>
        /// <param name="rebuildIfNeeded">Whether to build a new scan model if one wasn't built previously.</param>
        /// <param name="setTransitionTime">Whether to set the structure state's transition start time</param>
        private void MoveScanNext(bool resetScanTick, bool rebuildIfNeeded, bool setTransitionTime = false)
        {
            // Scanning steps only while started. Paused and stopped states keep the highlight
            // cleared.
            if (State != AccessMethodState.Started)
            {
                return;
            }

            if (resetScanTick)
            {
                _lastAutoScanTick = Environment.TickCount;
            }

            if (rebuildIfNeeded && _scanModel == null)
            {
                BuildScanModel(_curGroup);
                if (_stateStack.Count == 0)
                {
                    PushState(setTransitionTime);
                }
            }

            // The scan model may still be null here (e.g. after a screen model notification); if so, just return,
            // as this isn't operating in a 'scan' state.
            if (_waitingOnSwitch || _scanModel == null)
            {
                return;
            }

            _curScanItem = null;

            // Queues unhighlights without committing. Items highlighted again in this step
            // overwrite their queued entry, so they receive no highlight call and do not flicker.
            UnHighlightAll(false);

            // Auto-dive: a model with a single chain of several items has no useful chain level,
            // so item scanning starts directly in chain 0. This is flagged as an auto-dive only
            // inside a nested group, where no chain-level state was pushed.
            if (_scanState == ScanState.Chains && _scanModel.GetUpperBound(0) == 0 && GetNumChainItems(0) > 1)
            {
                if (_stateStack.Count > 1)
                {
                    _autoDiveInProgress = true;
                }

                _curChainIndex = 0;
                _scanState = ScanState.ChainItems;
            }

            if (_scanState == ScanState.Chains)
            {
                // A false result means the scan was reset or stopped. Only the queued unhighlights
                // still need committing.
                if (!UpdateScanLocation(ref _curChainPass, ref _curChainIndex, _scanModel.GetUpperBound(0),
                    idx => IsUpLevelMenuItem(_scanModel[idx, 0])))
                {
                    CommitPendingHighlights();
                    return;
                }

                var size = GetNumChainItems(_curChainIndex);
                for (var i = 0; i < size; i++)
                {
                    var chainItem = _scanModel[_curChainIndex, i];
                    // A chain is highlighted as a whole up to its first empty slot. In a
                    // multi-item chain, the trailing up-level item is left out so it is not lit as
                    // part of the row. Only the first item is featured and given a cue.
                    if (chainItem == null || size > 1 && IsUpLevelMenuItem(chainItem))
                    {
                        break;
                    }

                    HighlightItem(chainItem, i == 0 ? HighlightOptions.Featured | HighlightOptions.GroupHighlight : 0, false);

                    if (i == 0 && UseAudioFeedback)
                    {
                        PlayCue(chainItem);
                    }
                }
            }
            else if (_scanState == ScanState.ChainItems)
            {
                var maxIdx = GetNumChainItems(_curChainIndex);
                if (maxIdx <= 0)
                {
                    CommitPendingHighlights();
                    return;
                }

                if (!UpdateScanLocation(ref _curChainItemPass, ref _curChainItemIndex, maxIdx - 1, idx => IsUpLevelMenuItem(_scanModel[_curChainIndex, idx])))
                {
                    CommitPendingHighlights();
                    return;
                }

                var currSelectingElement = _scanModel[_curChainIndex, _curChainItemIndex];
                if (currSelectingElement == null)
                {
                    CommitPendingHighlights();
                    return;
                }

                HighlightItem(currSelectingElement, HighlightOptions.Featured, false);

                if (UseAudioFeedback)
                {
                    PlayCue(currSelectingElement);
                }

                // Only item-level scanning sets a current item. In the chain state it stays null,
                // and Select goes through GetNextState instead.
                _curScanItem = currSelectingElement;
            }
            else
            {
                Reset();
            }

            CommitPendingHighlights();
        }

        /// <summary>
        /// Sets the scan location within the scan model based on the pattern chosen by the user. This is done for
        /// both <see cref="ScanState.Chains"/> processing and for <see cref="ScanState.ChainItems"/> processing.
        /// </summary>
        /// <param name="curPass">The variable (by reference) representing the current pass count within the scan.</param>
        /// <param name="curIdx">The variable (by reference) representing the current scan location within the scan model.</param>
        /// <param name="maxChainIdx">The maximum value within the scan model.</param>
        /// <param name="shouldSkip">An optional function to determine if the item should be skipped.</param>
        /// <returns>True if scanning should proceed; false if scanning should stop or reset per the user's preference.</returns>
        private bool UpdateScanLocation(ref int curPass, ref int curIdx, int maxChainIdx, ShouldSkip shouldSkip)
        {
            // Advances one step and wraps at maxChainIdx. For example, with NumPasses 2 and
            // maxChainIdx 2 the index runs -1 to 0, 1, 2 (pass 0), then wraps to 0 (pass 1). After
            // the next wrap the pass count is 2, which is greater than 1, so the passes are done.
            curIdx += 1;
            // Up-level entries are stepped over only on the final pass. With NumPasses 0, curPass
            // never equals -1, so nothing is ever skipped.
            if (curPass == NumPasses - 1 && shouldSkip != null)
            {
                while (curIdx <= maxChainIdx)
                {
                    if (!shouldSkip(curIdx)) break;
                    curIdx += 1;
                }
            }

            if (curIdx <= maxChainIdx)
            {
                return true;
            }

            curIdx = 0;
            curPass += 1;

            var passDone = false;
            var dive = false;
            // A NumPasses of zero never completes a pass, so scanning loops indefinitely.
            if (NumPasses > 0 && curPass > NumPasses - 1)
            {
                passDone = true;
            }

            // A stack deeper than one means the scan is inside a nested group rather than at the
            // root level.
            if (_stateStack.Count > 1)
            {
                dive = true;
            }

            if (passDone)
            {
                // Listeners are told before the post-pass action resets or stops the scan.
                NumberOfPassesReached?.Invoke(this, EventArgs.Empty);
            }

            switch (PostPassAction)
            {
                case ScanPostPassAction.Reset:
                    if (passDone)
                    {
                        curPass = 0;
                        if (dive)
                        {
                            if (PostPassAction == ScanPostPassAction.Reset)
                            {
                                // In a nested group, completing the passes returns the whole scan
                                // to the root.
                                Reset();
                            }
                            else
                            {
                                PopState();
                            }

                            // Starts a fresh scan at once. The false return tells the caller to
                            // skip its own highlighting for this step.
                            MoveScanNext(true, true);
                            return false;
                        }

                        // At the root level, the pass counter zeroes and scanning simply continues
                        // from the first entry.
                        curIdx = 0;
                        return true;
                    }
                    break;
                case ScanPostPassAction.Stop:
                    if (passDone)
                    {
                        // Stop clears the scan position. Timer-driven types then wait for a switch
                        // before scanning again, while switch-driven types rebuild on the next
                        // Advance.
                        Reset();
                        _waitingOnSwitch = ScanType == Access.BasicAccess.ScanType.AutoScan
                                        || ScanType == Access.BasicAccess.ScanType.Inverse
                                        || ScanType == Access.BasicAccess.ScanType.OneSwitchDwell;
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Logic to determine the appropriate next state given the current position within the scan model
        /// and the selection properties of the items themselves.
        /// </summary>
        /// <returns>The next scan state.</returns>
        private ScanState GetNextState()
        {
            if (_scanState == ScanState.None)
            {
                return ScanState.Chains;
            }

            if (_scanState == ScanState.Chains)
            {
                // A chain with a single item is selected directly, skipping item-level scanning.
                // It is marked as an auto-dive because no state was pushed for it.
                if (GetNumChainItems(_curChainIndex) == 1)
                {
                    _curScanItem = _scanModel[_curChainIndex, 0];
                    _autoDiveInProgress = true;
                    return ScanState.Select;
                }

                return ScanState.ChainItems;
            }

            if (_scanState == ScanState.ChainItems)
            {
                return ScanState.Select;
            }

            /* Default case never hits */
            return ScanState.None;
        }

        /// <summary>
        /// Logic to handle the selection, through action or specific unique behavior, of the currently
        /// highlighted element in the scan model.
        /// </summary>
        private void SelectCurrent()
        {
            if (_curScanItem == null)
            {
                return;
            }

            UnHighlightAll(true);
            if (UseAudioFeedback)
            {
                MaybeStopFeedback();
            }

            switch (_curScanItem)
            {
                case IAccessibilityGroup curGroup:
                    // Descending into a group pushes the current position, which arms the
                    // transition delay, and rebuilds the model for the group. The indices are -1
                    // so the first step lands on index 0.
                    PushState(true);
                    _curGroup = curGroup;
                    _scanState = ScanState.Chains;
                    _scanModel = null;
                    _curScanItem = null;
                    _curChainPass = 0;
                    _curChainItemPass = 0;
                    _curChainIndex = -1;
                    _curChainItemIndex = -1;
                    BuildScanModel(_curGroup);
                    MoveScanNext(true, false);
                    break;

                case IAccessibilitySelectable curSelectable:
                    // Up-level items pop the state themselves in AccessibilitySelect, so they
                    // raise no selection notification.
                    var notify = !IsUpLevelMenuItem(_curScanItem);
                    curSelectable.AccessibilitySelect(false, () =>
                    {
                        if (notify)
                        {
                            OnScreenModelNotification(ScreenModelNotification.AccessibleItemSelected, _curScanItem);
                        }
                    });

                    // Prevent double advance on selection notification and select()
                    if (ScreenChangeInProgress)
                    {
                        return;
                    }

                    HandleNotifications();

                    MoveScanNext(true, true);
                    break;
            }
        }

        /// <summary>
        /// Logic to handle the accessible screen model notifications that have occurred.
        /// </summary>
        private void HandleNotifications()
        {
            var currentNotifications = _notifications;
            if (currentNotifications == ScreenModelNotification.None)
            {
                return;
            }

            // Any screen-change end, or All, discards the scan position entirely.
            if (currentNotifications.HasFlag(ScreenModelNotification.All) ||
                currentNotifications.HasFlag(ScreenModelNotification.PageChangeEnded) ||
                currentNotifications.HasFlag(ScreenModelNotification.RotationEnded) ||
                currentNotifications.HasFlag(ScreenModelNotification.ScrollEnded) ||
                currentNotifications.HasFlag(ScreenModelNotification.SizingEnded) ||
                currentNotifications.HasFlag(ScreenModelNotification.ModeChangeEnded) ||
                currentNotifications.HasFlag(ScreenModelNotification.AccessibleModalClosed) ||
                currentNotifications.HasFlag(ScreenModelNotification.AccessibleModalOpened))
            {
                Reset();
            }
            else if (currentNotifications.HasFlag(ScreenModelNotification.ButtonAccessibilityChanged))
            {
                if (!ScanFromLastSelection)
                {
                    Reset();
                }
                else
                {
                    // With ScanFromLastSelection, the model is rebuilt around the item that was
                    // highlighted, and scanning resumes just past it. If the position could not be
                    // restored, the scan falls back to a full reset.
                    if (_scanState == ScanState.ChainItems && _curChainItemIndex >= _scanModel.GetLowerBound(1) && _curChainItemIndex <= _scanModel.GetUpperBound(1))
                    {
                        var scanItem = _scanModel[_curChainIndex, _curChainItemIndex];
                        _scanModel = null;
                        BuildScanModel(_curGroup, scanItem);
                    }

                    if (!_restoredScanAfterRebuild)
                    {
                        Reset();
                    }
                }
            }
            else if (currentNotifications.HasFlag(ScreenModelNotification.CommandsFinished) ||
                     currentNotifications.HasFlag(ScreenModelNotification.AccessibleItemSelected) ||
                     currentNotifications.HasFlag(ScreenModelNotification.SystemButtonSelected))
            {
                // StayInside groups return to the state pushed on entry instead of resetting.
                // After an auto-dive no such state exists, so the current one is pushed first. The
                // auto-dive flag is kept across PopState, which clears it.
                if (_curGroup is IScanGroup scanGroup && scanGroup.StayInside)
                {
                    if (_autoDiveInProgress)
                    {
                        PushState(false);
                    }

                    var wasAutoDive = _autoDiveInProgress;
                    PopState();
                    _autoDiveInProgress = wasAutoDive;
                }
                else if (!ScanFromLastSelection)
                {
                    // The reset would recompute the wait flag, so the previous value is kept to
                    // preserve a pending wait.
                    var wasOnWait = _waitingOnSwitch;
                    Reset();
                    _waitingOnSwitch = wasOnWait;
                }
                else
                {
                    // Steps back one, so the next step highlights the same chain or item again.
                    // For example, item index 3 becomes 2 and the next UpdateScanLocation returns
                    // to 3.
                    if (_scanState == ScanState.Chains && _curChainIndex >= 0)
                    {
                        _curChainIndex--;
                    }
                    else if (_scanState == ScanState.ChainItems && _curChainItemIndex >= 0)
                    {
                        _curChainItemIndex--;
                    }
                }
            }

            if (ScanType == Access.BasicAccess.ScanType.AutoScan)
            {
                if (!AutoScanAfterSelection && currentNotifications.HasFlag(ScreenModelNotification.AccessibleItemSelected))
                {
                    _waitingOnSwitch = true;
                }

                if (currentNotifications.HasFlag(ScreenModelNotification.PageChangeEnded) ||
                    currentNotifications.HasFlag(ScreenModelNotification.AccessibleModalOpened) ||
                    currentNotifications.HasFlag(ScreenModelNotification.AccessibleModalClosed))
                {
                    _waitingOnSwitch = !AutoScanAfterPageChange;
                }

                // With Switch or SpeakingFinished, scanning waits when speech starts. Only
                // SpeakingFinished clears the wait on SpeechEnded, and when both flags arrive in
                // one batch the wait is set and then cleared.
                if (!_waitingOnSwitch && currentNotifications.HasFlag(ScreenModelNotification.SpeechStarted))
                {
                    _waitingOnSwitch = AutoScanAfterSpeaking == Access.BasicAccess.AutoScanAfterSpeaking.Switch ||
                                        AutoScanAfterSpeaking == Access.BasicAccess.AutoScanAfterSpeaking.SpeakingFinished;
                }

                if (_waitingOnSwitch && currentNotifications.HasFlag(ScreenModelNotification.SpeechEnded) &&
                    AutoScanAfterSpeaking == Access.BasicAccess.AutoScanAfterSpeaking.SpeakingFinished)
                {
                    _waitingOnSwitch = false;
                }
            }
            else if (ScanType == Access.BasicAccess.ScanType.OneSwitchDwell && currentNotifications.HasFlag(ScreenModelNotification.AccessibleItemSelected))
            {
                _dwellStartTick = 0;
                _waitingOnSwitch = true;
            }

            // Notifications accumulate between calls. Clearing them here makes each batch apply
            // once.
            _notifications = ScreenModelNotification.None;
        }

        /// <summary>
        /// Method to play the currently highlighted item's audio cue, if any.
        /// </summary>
        /// <param name="item"></param>
        private void PlayCue(IAccessibilityItem item)
        {
            if (item == null)
            {
                return;
            }

            // Counts overlapping cues, so the scan pauses until the last one finishes.
            _audioCuePlayingCount++;
            item.PlayAccessibilityCue(AccessibilityCueOptions.Descriptive, () =>
            {
                _audioCuePlayingCount--;

                // Runs an update immediately when cues finish, rather than waiting for the next
                // timer tick.
                if (_audioCuePlayingCount == 0 && _updaterStarted)
                {
                    OnUpdate();
                }
            });
        }

        /// <summary>
        /// Adds the ability to return to the scan location, scan state, and current group, if the user navigated
        /// downward within a menu. Also to set a transition time between state changes, if configured.
        /// </summary>
        private void PushState(bool setTransitionTime)
        {
            // Records the position that PopState later returns to.
            _stateStack.Push(new ScanStateItem(_curChainIndex, _curChainItemIndex, _curGroup, _scanState));

            if (AutoScanTransitionInterval > 0 & setTransitionTime)
            {
                _transitionStartTick = Environment.TickCount;
            }
        }

        /// <summary>
        /// Restores the scan location, scan state, and current group from the state stack when backing out of a menu.
        /// </summary>
        private void PopState()
        {
            // Clears the model so it is rebuilt for the restored group. Stack.Pop throws
            // InvalidOperationException when the stack is empty, so a state must have been pushed.
            _scanModel = null;
            _curScanItem = null;
            _curChainItemPass = 0;
            _curChainPass = 0;
            _autoDiveInProgress = false;

            var poppedState = _stateStack.Pop();
            _curChainIndex = poppedState.ChainIndex;
            _curChainItemIndex = poppedState.ChainItemIndex;
            _curGroup = poppedState.Group;
            _scanState = poppedState.State;

            // The restored level restarts from its first entry: item scanning restarts within the
            // saved chain, and chain scanning from the first chain.
            if (_scanState == ScanState.ChainItems)
            {
                _curChainItemIndex = -1;
            }
            else if (_scanState == ScanState.Chains)
            {
                _curChainIndex = -1;
            }

            if (AutoScanTransitionInterval > 0)
            {
                _transitionStartTick = Environment.TickCount;
            }
        }

        /// <summary>
        /// A private method that builds a scan model (a two-dimensional array of accessible items) from a
        /// flattened accessibility model provided by the vended <see href="IAccessibilityGroup.BuildAccessibilityModel"/> implementation.
        /// </summary>
        /// <param name="targetGroup">Top-level group to obtain the accessiblity model for.</param>
        /// <param name="restoreToItem">Optional restore point.</param>
        private void BuildScanModel(IAccessibilityGroup targetGroup, IAccessibilityItem restoreToItem = null)
        {
            if (targetGroup == null)
            {
                return;
            }

            var screenModel = new List<IAccessibilityItem>();
            targetGroup.BuildAccessibilityModel(screenModel, GroupScan);

            // An empty group leaves _scanModel null, which callers treat as nothing to scan.
            if (screenModel.Count == 0)
            {
                return;
            }

            _effectivePattern = Pattern;

            List<ScanModelItem> scanItemList;
            // Group scanning with any IScanGroup present forces a single linear chain.
            if (GroupScan && screenModel.Any(ai => ai is IScanGroup))
            {
                _effectivePattern = ScanPattern.Linear;
                scanItemList = BuildAndSortGroupScanModel(screenModel);
            }
            else
            {
                scanItemList = new List<ScanModelItem>();
                foreach (var ai in screenModel)
                {
                    scanItemList.Add(new ScanModelItem(-1, -1, ai));
                }

                if (_effectivePattern == ScanPattern.RowColumn)
                    scanItemList.Sort(SortTLBR);
                else if (_effectivePattern == ScanPattern.ColumnRow)
                    scanItemList.Sort(SortTLTR);
                else if (_effectivePattern == ScanPattern.Linear)
                    scanItemList.Sort(SortLinear);
            }

            if (_effectivePattern == ScanPattern.Linear)
            {
                var index = 0;
                foreach (var scanItem in scanItemList)
                {
                    scanItem.ChainIndex = 0;
                    scanItem.ChainItemIndex = index++;
                }
            }
            else
            {
                // Rows (or columns) are carved out greedily, starting from the first item in
                // sorted order. That item is the top-left for RowColumn or the left-top for
                // ColumnRow, and it seeds chain 0.
                FindWithinThreshold(scanItemList, scanItemList[0], 0, _effectivePattern == ScanPattern.ColumnRow);
            }

            var maxChains = GetMaxChains(scanItemList);
            var maxChainItems = GetMaxChainItems(scanItemList);

            // Up-level slots are added only here. A nested group with more than one chain gets an
            // extra final chain holding a single up-level item. Every chain with more than one
            // item gets a trailing up-level slot when nested, or at the root when the pattern is
            // RowColumn or ColumnRow with several chains.
            var needsUpLevels = _curGroup != _rootGroup && maxChains > 1;
            var surroundingNeedsUpLevels = maxChainItems > 1 && (_curGroup != _rootGroup || _effectivePattern != ScanPattern.Linear && maxChains > 1);
            // Worked example: a nested group in RowColumn with 3 rows of up to 4 items gives
            // maxChains 3 + 1 = 4 and maxChainItems 4 + 1 = 5, so the array is 4 x 5.
            maxChains += needsUpLevels ? 1 : 0;
            maxChainItems += surroundingNeedsUpLevels ? 1 : 0;

            _scanModel = new IAccessibilityItem[maxChains, maxChainItems];
            foreach (var scanItem in scanItemList)
            {
                _scanModel[scanItem.ChainIndex, scanItem.ChainItemIndex] = scanItem.ScreenModelItem;
            }

            // Restoration runs before the up-level items are inserted, so it works only with
            // indices taken from the item list.
            RestoreScanState(restoreToItem, scanItemList, _effectivePattern);

            if (needsUpLevels)
            {
                // The extra up-level chain is positioned from the last item of the last real
                // chain.
                var lastItem = _scanModel[maxChains - 2, GetNumChainItems(maxChains - 2) - 1];
                _scanModel[maxChains - 1, 0] = new UpLevelScanItem(this, GetProposedUpLevelScanItemBounds(lastItem));
            }

            for (var i = 0; i < maxChains; i++)
            {
                var numChains = GetNumChainItems(i);
                // The up-level item takes the first empty slot right after the chain's last item.
                // One-item chains, including the up-level chain itself, get none.
                if (numChains > 1 & surroundingNeedsUpLevels)
                {
                    _scanModel[i, numChains] = new UpLevelScanItem(this, GetProposedUpLevelScanItemBounds(_scanModel[i, numChains - 1]));
                }
            }
        }

        /// <summary>
        /// Build and sort a list of scan model items from the given initial screen model. This functionality gets
        /// called recursively, if needed, when sub-groups are found.
        /// </summary>
        /// <param name="screenModel">Initial screen model.</param>
        /// <returns>List of scan model items based on the passed-in screen model.</returns>
        private List<ScanModelItem> BuildAndSortGroupScanModel(IEnumerable<IAccessibilityItem> screenModel)
        {
            var scanItemList = screenModel.Select(item => new ScanModelItem(-1, -1, item)).ToList();
            scanItemList.Sort(SortLinear);

            var toProcess = new List<Tuple<ScanModelItem, List<ScanModelItem>>>();
            foreach (var scanModelItem in scanItemList)
            {
                // Passthrough groups are replaced in place by their own sorted members,
                // recursively. Splicing happens after the enumeration, since changing the list
                // inside the foreach would throw.
                if (scanModelItem.ScreenModelItem is IScanGroup scanGroup && scanGroup.Passthrough)
                {
                    var subList = new List<IAccessibilityItem>();
                    scanGroup.BuildAccessibilityModel(subList, GroupScan);
                    var subItems = BuildAndSortGroupScanModel(subList);
                    toProcess.Add(new Tuple<ScanModelItem, List<ScanModelItem>>(scanModelItem, subItems));
                }
            }

            foreach (var tuple in toProcess)
            {
                var index = scanItemList.IndexOf(tuple.Item1);
                // Inserting before removing keeps the members at the group's former position.
                scanItemList.InsertRange(index, tuple.Item2);
                scanItemList.Remove(tuple.Item1);
            }

            return scanItemList;
        }

        /// <summary>
        /// Obtain a bounds to represent the up-level scan item that represents a path back to the previous screen model group.
        /// </summary>
        /// <param name="item">The last item before an up-level item; used to position the up-level item if needed.</param>
        /// <returns>A computed accessibility bounds, with respect to the parent group's coordinate system.</returns>
        private BritezaAccessRect GetProposedUpLevelScanItemBounds(IAccessibilityItem item)
        {
            // Menu-aware groups may propose where the up-level item should appear. Other items
            // lend their own bounds.
            if (!(item is IScanMenuAwareAccessibilityGroup scanMenu))
            {
                return item.AccessibilityBounds;
            }

            return scanMenu.ProposedUpLevelScanItemBounds;
        }

        /// <summary>
        /// Logic to restore the scan point after a rebuild; ensures the same item is still highlighted, if possible.
        /// </summary>
        /// <param name="restoreItem">An item to try to restore the scan point to.</param>
        /// <param name="scanItemList">The list of scan model items that results from the build pass.</param>
        private void RestoreScanState(IAccessibilityItem restoreItem, List<ScanModelItem> scanItemList, ScanPattern pattern)
        {
            _restoredScanAfterRebuild = false;

            if (restoreItem == null || scanItemList == null || _scanState != ScanState.ChainItems)
            {
                return;
            }

            // Linear scans search the whole list. Other patterns search only the row or column
            // that the restore item lies in.
            var items = pattern == ScanPattern.Linear
                ? scanItemList
                : FindAllWithinThreshold(scanItemList, restoreItem.AccessibilityBounds, pattern == ScanPattern.ColumnRow);

            if (!items.Any())
            {
                return;
            }

            var item = FindNextChainItem(items, restoreItem.AccessibilityBounds, pattern);
            if (item == null)
            {
                var chainItem = items.FirstOrDefault();
                if (chainItem == null)
                {
                    return;
                }

                _curChainIndex = chainItem.ChainIndex;
                // When no item lies past the restore point, the index is set to the chain's last
                // slot, so the next step wraps to the start of that chain.
                _curChainItemIndex = GetNumChainItems(_curChainIndex) - 1;
            }
            else
            {
                _curChainIndex = item.ChainIndex;
                // One less than the target, because the next scan step increments before
                // highlighting.
                _curChainItemIndex = item.ChainItemIndex - 1;
            }

            // A restored scan continues without a transition delay.
            _transitionStartTick = 0;
            _restoredScanAfterRebuild = true;
        }

        /// <summary>
        /// Handle events from the (internal) up-level scan item.
        /// </summary>
        private void OnMenuEvent(ScanMenuItem menuItem)
        {
            if (menuItem == ScanMenuItem.Up)
            {
                PopState();
            }
        }

        /// <summary>
        /// Logic to kick off <see cref="MaybeStartUpdates"/>, if needed, depending on scan type; to ensure that
        /// scanning begins exactly when the user wants it to.
        /// </summary>
        /// <param name="forceStart">Forcibly start the updater.</param>
        private void MaybeStartUpdater(bool forceStart = false)
        {
            // Restarting the scan tick makes the first step wait a full interval.
            _lastAutoScanTick = Environment.TickCount;

            var shouldStart = false;
            if (ScanType == Access.BasicAccess.ScanType.AutoScan ||
                ScanType == Access.BasicAccess.ScanType.OneSwitch ||
                ScanType == Access.BasicAccess.ScanType.OneSwitchDwell)
            {
                shouldStart = true;
            }
            else if (ScanType == Access.BasicAccess.ScanType.TwoSwitch && EffectiveSwitchHoldTime != 0)
            {
                shouldStart = true;
            }

            if (forceStart || shouldStart)
            {
                _updaterStarted = MaybeStartUpdates();
            }
        }

        /// <summary>
        /// Logic to kick off <see cref="StopUpdates"/>; to ensure that scanning begins exactly when the user wants it to.
        /// </summary>
        private void StopUpdater()
        {
            StopUpdates();
            _updaterStarted = false;
        }

        /// <summary>
        /// Unhighlight all highlighted items.
        /// </summary>
        /// <param name="commit">Synchronously commit the queued highlight updates.</param>
        private void UnHighlightAll(bool commit)
        {
            // Queues None for every lit item. A HighlightItem call in the same batch overwrites
            // the entry.
            foreach (var item in _currentHighlights.Keys)
                _pendingHighlights[item] = new HighlightInfo(HighlightState.None, HighlightOptions.None);
            if (commit) CommitPendingHighlights();
        }

        /// <summary>
        /// Highlight the specified item.
        /// </summary>
        /// <param name="item">The item to highlight.</param>
        /// <param name="options">The options to send the element's highlight method</param>
        /// <param name="commit">Synchronously commit the queued highlight updates.</param>
        private void HighlightItem(IAccessibilityItem item, HighlightOptions options, bool commit)
        {
            _pendingHighlights[item] = new HighlightInfo(HighlightState.Primary, options);
            if (commit) CommitPendingHighlights();
        }

        /// <summary>
        /// Commit the queued highlight updates.
        /// </summary>
        private void CommitPendingHighlights()
        {
            foreach (var item in _pendingHighlights)
            {
                if (_currentHighlights.TryGetValue(item.Key, out var currentHighlightInfo))
                {
                    // Only changed highlights are sent to the item.
                    if (currentHighlightInfo.State == item.Value.State)
                        if (currentHighlightInfo.Options == item.Value.Options)
                            continue;
                }

                item.Key.AccessibilityHighlight(item.Value);

                // Items set to None leave the current set, so later unhighlight passes do not
                // touch them again.
                if (item.Value.State != HighlightState.None)
                {
                    _currentHighlights[item.Key] = item.Value;
                }
                else
                {
                    _currentHighlights.Remove(item.Key);
                }
            }

            _pendingHighlights.Clear();
        }

        /// <summary>
        /// Get the number of chain items in the given chain index.
        /// </summary>
        /// <param name="chainIndex">Chain index to get the count for.</param>
        /// <returns>The number of chain items in the given chain index.</returns>
        private int GetNumChainItems(int chainIndex)
        {
            if (_scanModel == null)
            {
                return 0;
            }

            // A null model or out-of-range chain counts as empty.
            if (chainIndex < 0 || chainIndex > _scanModel.GetUpperBound(0))
            {
                return 0;
            }

            // Chains are packed from slot 0, so the count is the index of the first empty slot. A
            // chain with no empty slot returns UpperBound(1) + 1.
            var numRows = _scanModel.GetUpperBound(1);
            var row = 0;
            for (; row <= numRows; row++)
            {
                if (_scanModel[chainIndex, row] == null)
                {
                    return row;
                }
            }

            return row;
        }

        /// <summary>
        /// Clear focus from the last pressed switch.
        /// </summary>
        private void ClearFocusedSwitch()
        {
            _focusedSwitch = 0;
        }

        /// <summary>
        /// Find chains within a given threshold.
        /// </summary>
        /// <param name="scanItemList"></param>
        /// <param name="item"></param>
        /// <param name="chain"></param>
        /// <param name="byCol"></param>
        private static void FindWithinThreshold(List<ScanModelItem> scanItemList, ScanModelItem item, int chain, bool byCol)
        {
            // Recursive row/column builder. The seed's band is its full height (rows) or width
            // (columns), since RangeStart and RangeEnd are 0 and 1. Every still-unassigned item
            // overlapping that band joins the chain. Items that start on the next row, or sit
            // wholly inside another member, are then dropped. The remaining items are indexed by
            // position along the row, and the first leftover item seeds chain + 1.
            item.ChainIndex = chain;
            var bounds = item.ScreenModelItem.AccessibilityBounds;
            var dimensionStart = byCol ? bounds.Left : bounds.Top;
            var dimensionLength = byCol ? bounds.Width : bounds.Height;
            var testStart = dimensionStart + dimensionLength * RangeStart;
            var testEnd = dimensionStart + dimensionLength * RangeEnd;

            foreach (var scanItem in scanItemList)
            {
                if (scanItem.ChainIndex == -1)
                {
                    var scanBounds = scanItem.ScreenModelItem.AccessibilityBounds;
                    var testRect = byCol
                        ? new BritezaAccessRect(testStart, scanBounds.Top, testEnd - testStart, scanBounds.Height)
                        : new BritezaAccessRect(scanBounds.Left, testStart, scanBounds.Width, testEnd - testStart);

                    var intersection = BritezaAccessRect.Intersect(scanBounds, testRect);

                    if (!intersection.IsEmpty)
                    {
                        scanItem.ChainIndex = chain;
                    }
                }
            }

            foreach (var scanItem in scanItemList)
            {
                if (scanItem.ChainIndex == chain)
                {
                    var rowEnd = byCol ? scanItem.ScreenModelItem.AccessibilityBounds.Left +
                                         scanItem.ScreenModelItem.AccessibilityBounds.Width :
                        scanItem.ScreenModelItem.AccessibilityBounds.Top + scanItem.ScreenModelItem.AccessibilityBounds.Height;

                    foreach (var scanItem2 in scanItemList)
                    {
                        if (scanItem2.ChainIndex == chain && scanItem2 != scanItem)
                        {
                            var start = byCol ? scanItem2.ScreenModelItem.AccessibilityBounds.Left : scanItem2.ScreenModelItem.AccessibilityBounds.Top;

                            // Drops a member that starts at, or within 0.1 of, another member's
                            // far edge, because it belongs to a later row. For example, with a
                            // member at Top 0 and Height 50 the edge is 50, so Top 49.95 or 60 is
                            // dropped and Top 45 stays.
                            if (IsClose(start, rowEnd, 0.1f) || start >= rowEnd)
                            {
                                scanItem2.ChainIndex = -1;
                            }
                        }
                    }
                }
            }

            foreach (var scanItem in scanItemList)
            {
                // A member whose bounds fully contain another member pushes that inner item back
                // to unassigned, so nested items get their own chain.
                if (scanItem.ChainIndex == chain)
                {
                    var bounds2 = scanItem.ScreenModelItem.AccessibilityBounds;
                    foreach (var scanItem2 in scanItemList)
                    {
                        if (scanItem2.ChainIndex == chain &&
                            scanItem2 != scanItem && bounds2.Contains(scanItem2.ScreenModelItem.AccessibilityBounds))
                        {
                            scanItem2.ChainIndex = -1;
                        }
                    }
                }
            }

            var chainMembers = new List<ScanModelItem>();
            foreach (var scanItem in scanItemList)
            {
                if (scanItem.ChainIndex == chain)
                {
                    chainMembers.Add(scanItem);
                }
            }

            if (chainMembers.Count > 0)
            {
                chainMembers.Sort((item1, item2) =>
                {
                    var bounds1 = item1.ScreenModelItem.AccessibilityBounds;
                    var bounds2 = item2.ScreenModelItem.AccessibilityBounds;
                    var start1 = byCol ? bounds1.Top : bounds1.Left;
                    var start2 = byCol ? bounds2.Top : bounds2.Left;
                    return start1 - start2 > 0 ? 1 : -1;
                });

                for (var i = 0; i < chainMembers.Count; i++)
                {
                    chainMembers[i].ChainItemIndex = i;
                }
            }

            foreach (var scanItem in scanItemList)
            {
                if (scanItem.ChainIndex == -1)
                {
                    // Only the first unassigned item seeds the next chain, and the return stops
                    // this loop. The remaining items are handled inside the recursive call, so
                    // recursion depth equals the chain count.
                    FindWithinThreshold(scanItemList, scanItem, chain + 1, byCol);
                    return;
                }
            }
        }

        /// <summary>
        /// Find all the chains within a given threshold. This API is different than <see cref="FindWithinThreshold"/>
        /// in that it's used to rebuild the scan in a specific way after it's been built initially.
        /// </summary>
        /// <param name="scanItemList"></param>
        /// <param name="bounds">Reference bounds for the search.</param>
        /// <param name="byCol">Modifier for the search.</param>
        private static List<ScanModelItem> FindAllWithinThreshold(List<ScanModelItem> scanItemList, BritezaAccessRect bounds, bool byCol)
        {
            var result = new List<ScanModelItem>();

            var dimensionStart = byCol ? bounds.Left : bounds.Top;
            var dimensionLength = byCol ? bounds.Width : bounds.Height;
            var testStart = dimensionStart + dimensionLength * RangeStart;
            var testEnd = dimensionStart + dimensionLength * RangeEnd;

            // Every item is tested regardless of its chain assignment, because this runs on an
            // already-built list.
            foreach (var scanItem in scanItemList)
            {
                var scanBounds = scanItem.ScreenModelItem.AccessibilityBounds;
                var testRect = byCol
                    ? new BritezaAccessRect(testStart, scanBounds.Top, testEnd - testStart, scanBounds.Height)
                    : new BritezaAccessRect(scanBounds.Left, testStart, scanBounds.Width, testEnd - testStart);

                var intersection = BritezaAccessRect.Intersect(scanBounds, testRect);
                if (!intersection.IsEmpty)
                {
                    result.Add(scanItem);
                }
            }

            // Items starting on a later row are marked for removal, using the same 0.1 tolerance
            // as FindWithinThreshold.
            var toRemove = new List<ScanModelItem>();
            foreach (var item in result)
            {
                var rowEnd = byCol ? item.ScreenModelItem.AccessibilityBounds.Left +
                                     item.ScreenModelItem.AccessibilityBounds.Width :
                    item.ScreenModelItem.AccessibilityBounds.Top + item.ScreenModelItem.AccessibilityBounds.Height;

                foreach (var item2 in result)
                {
                    if (item2 != item)
                    {
                        var start = byCol ? item2.ScreenModelItem.AccessibilityBounds.Left : item2.ScreenModelItem.AccessibilityBounds.Top;
                        if (IsClose(start, rowEnd, 0.1f) || start >= rowEnd)
                        {
                            toRemove.Add(item2);
                        }
                    }
                }
            }

            // Unlike FindWithinThreshold, items contained within a band member are kept rather
            // than removed.
            foreach (var item in result)
            {
                var itemBounds = item.ScreenModelItem.AccessibilityBounds;
                foreach (var item2 in scanItemList)
                {
                    if (item2 != item && itemBounds.Contains(item2.ScreenModelItem.AccessibilityBounds))
                    {
                        toRemove.Remove(item2);
                    }
                }
            }

            foreach (var item in toRemove)
            {
                result.Remove(item);
            }

            if (result.Count == 0)
            {
                return result;
            }

            result.Sort((item1, item2) =>
            {
                var bounds1 = item1.ScreenModelItem.AccessibilityBounds;
                var bounds2 = item2.ScreenModelItem.AccessibilityBounds;

                var start1 = byCol ? bounds1.Top : bounds1.Left;
                var start2 = byCol ? bounds2.Top : bounds2.Left;

                return start1 - start2 > 0 ? 1 : -1;
            });

            return result;
        }

        /// <summary>
        /// Determine if the passed-in <paramref name="value"/> is within the epsilon of <paramref name="toValue"/>.
        /// </summary>
        /// <param name="value">Value to test</param>
        /// <param name="toValue">Value to test against.</param>
        /// <param name="epsilon">Fudge factor threshold.</param>
        /// <returns>True if the value is within the epsilon; false otherwise.</returns>
        private static bool IsClose(float value, float toValue, float epsilon)
        {
            // Both bounds are exclusive: the value must lie strictly between toValue - epsilon and
            // toValue + epsilon.
            return value > toValue - epsilon && value < toValue + epsilon;
        }

        /// <summary>
        /// Determine the number of chain 'columns' in the scan model, based on <see href="ScanItem.ChainIndex"/>.
        /// </summary>
        /// <param name="scanItemList">List of scan items to do the search on.</param>
        /// <returns>The numbers of chains in the scan model.</returns>
        private static int GetMaxChains(IReadOnlyList<ScanModelItem> scanItemList)
        {
            var result = -1;
            foreach (var item in scanItemList)
            {
                if (item.ChainIndex > result)
                {
                    result = item.ChainIndex;
                }
            }

            // Returns a count rather than an index. An empty or unassigned list gives 0.
            return result + 1;
        }

        /// <summary>
        /// Determine the number of chain 'rows' in the scan model, based on <see href="ScanItem.ChainItemIndex"/>.
        /// </summary>
        /// <param name="scanItemList">List of scan items to do the search on.</param>
        /// <returns>The numbers of chains in the scan model.</returns>
        private static int GetMaxChainItems(IReadOnlyList<ScanModelItem> scanItemList)
        {
            var result = -1;
            foreach (var item in scanItemList)
            {
                if (item.ChainItemIndex > result)
                {
                    result = item.ChainItemIndex;
                }
            }

            return result + 1;
        }

        /// <summary>
        /// Used in sorting (through <see cref="List&lt;&gt;.Sort"/> to order elements Top-Left to Bottom-Right.
        /// </summary>
        private static int SortTLBR(ScanModelItem item1, ScanModelItem item2)
        {
            var item1Left = item1.ScreenModelItem.AccessibilityBounds.Left;
            var item1Top = item1.ScreenModelItem.AccessibilityBounds.Top;
            var item2Left = item2.ScreenModelItem.AccessibilityBounds.Left;
            var item2Top = item2.ScreenModelItem.AccessibilityBounds.Top;

            // Items within 0.1 on both axes compare as equal.
            if (Math.Abs(item1Left - item2Left) < 0.1f && Math.Abs(item1Top - item2Top) < 0.1f)
            {
                return 0;
            }

            var topSubtraction = (item1Top - item2Top);
            if (Math.Abs(topSubtraction) > SortingEpsilon)
            {
                return topSubtraction > 0 ? 1 : -1;
            }

            return item1Left - item2Left > 0 ? 1 : -1;
        }

        /// <summary>
        /// Used in sorting (through <see cref="List&lt;&gt;.Sort"/> to order elements Top-Left to Top-Right.
        /// </summary>
        private static int SortTLTR(ScanModelItem item1, ScanModelItem item2)
        {
            var item1Left = item1.ScreenModelItem.AccessibilityBounds.Left;
            var item1Top = item1.ScreenModelItem.AccessibilityBounds.Top;
            var item2Left = item2.ScreenModelItem.AccessibilityBounds.Left;
            var item2Top = item2.ScreenModelItem.AccessibilityBounds.Top;

            if (Math.Abs(item1Left - item2Left) < 0.1f && Math.Abs(item1Top - item2Top) < 0.1f)
            {
                return 0;
            }

            // Columns: lefts within SortingEpsilon count as the same column, and are then ordered
            // by top.
            var leftSubtraction = (item1Left - item2Left);
            if (Math.Abs(leftSubtraction) > SortingEpsilon)
            {
                return leftSubtraction > 0 ? 1 : -1;
            }

            return item1Top - item2Top > 0 ? 1 : -1;
        }

        /// <summary>
        /// Used in sorting (through <see cref="List&lt;&gt;.Sort"/> for both linear and custom item ordering.
        /// </summary>
        private static int SortLinear(ScanModelItem item1, ScanModelItem item2)
        {
            var order1 = -1;
            if (item1.ScreenModelItem is IScanGroupItem ai1)
            {
                order1 = ai1.CustomScanOrder ?? -1;
            }

            var order2 = -1;
            if (item2.ScreenModelItem is IScanGroupItem ai2)
            {
                order2 = ai2.CustomScanOrder ?? -1;
            }

            // Custom order wins as soon as either item has one. An item without one (-1) sorts
            // before any ordered item, for example orders -1 and 3 give -4.
            if (order1 >= 0 || order2 >= 0)
            {
                return order1 - order2;
            }

            var item1Left = item1.ScreenModelItem.AccessibilityBounds.Left;
            var item1Top = item1.ScreenModelItem.AccessibilityBounds.Top;
            var item2Left = item2.ScreenModelItem.AccessibilityBounds.Left;
            var item2Top = item2.ScreenModelItem.AccessibilityBounds.Top;

            if (Math.Abs(item1Left - item2Left) < 0.1f && Math.Abs(item1Top - item2Top) < 0.1f)
            {
                return 0;
            }

            // Tops within SortingEpsilon (2) count as the same row. For example, tops 10 and 11.5
            // are ordered by left, while 10 and 13 are ordered by top.
            var topSubtraction = (item1Top - item2Top);
            if (Math.Abs(topSubtraction) > SortingEpsilon)
            {
                return topSubtraction > 0 ? 1 : -1;
            }

            var leftSubtraction = (item1Left - item2Left);
            if (Math.Abs(leftSubtraction) > SortingEpsilon)
            {
                return leftSubtraction > 0 ? 1 : -1;
            }

            return 0;
        }

        /// <summary>
        /// Part of the group scan model building pass logic; used in linear-based scans only to find the next linear-based item
        /// for consideration in <see cref="BuildScanModel"/>.
        /// </summary>
        /// <param name="sortedChainItems">Chain items to work with.</param>
        /// <param name="testRect">Bounds to use in the search.</param>
        /// <param name="pattern">The surrounding scan pattern.</param>
        private static ScanModelItem FindNextChainItem(IReadOnlyList<ScanModelItem> sortedChainItems, BritezaAccessRect testRect, ScanPattern pattern)
        {
            // Relies on sorted input, returning the first item past the restore point. RowColumn
            // means to its right, ColumnRow means below it, and Linear means to its right on the
            // same top or anywhere lower.
            foreach (var item in sortedChainItems)
            {
                var itemBounds = item.ScreenModelItem.AccessibilityBounds;
                switch (pattern)
                {
                    case ScanPattern.RowColumn:
                        if (itemBounds.Left > testRect.Left)
                        {
                            return item;
                        }
                        break;

                    case ScanPattern.ColumnRow:
                        if (itemBounds.Top > testRect.Top)
                        {
                            return item;
                        }
                        break;

                    case ScanPattern.Linear:
                        if (IsClose(itemBounds.Top, testRect.Top, 0.1f) && itemBounds.Left > testRect.Left)
                        {
                            return item;
                        }
                        if (itemBounds.Top > testRect.Top)
                        {
                            return item;
                        }
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Determine whether a given item is an up-level item.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns>True if the item is an up-level item; false otherwise.</returns>
        private static bool IsUpLevelMenuItem(IAccessibilityItem item)
        {
            return item is UpLevelScanItem;
        }

        /// <summary>
        /// A simple class to represent scan model items.
        /// </summary>
        private class ScanModelItem
        {
            public ScanModelItem(int chainIndex, int chainItemIndex, IAccessibilityItem screenModelItem)
            {
                ChainIndex = chainIndex;
                ChainItemIndex = chainItemIndex;
                ScreenModelItem = screenModelItem;
            }

            /// <summary>Gets or sets the chain index.</summary>
            public int ChainIndex { get; set; }

            /// <summary>Gets or sets the chain item index.</summary>
            public int ChainItemIndex { get; set; }

            /// <summary>Gets the screen model item.</summary>
            public IAccessibilityItem ScreenModelItem { get; }
        }

        /// <summary>
        /// A private state item to represent the stack of <see cref="PushState"/> and <see cref="PopState"/> operations.
        /// </summary>
        private struct ScanStateItem
        {
            /// <summary>Gets the current chain index of the pushed state.</summary>
            public int ChainIndex { get; }

            /// <summary>Gets the current chain item index of the pushed state.</summary>
            public int ChainItemIndex { get; }

            /// <summary>Gets the current group of the pushed state.</summary>
            public IAccessibilityGroup Group { get; }

            /// <summary>Gets the current scanning state of the pushed state.</summary>
            public ScanState State { get; }

            public ScanStateItem(int chainIndex, int chainItemIndex, IAccessibilityGroup group, ScanState state)
            {
                ChainIndex = chainIndex;
                ChainItemIndex = chainItemIndex;
                Group = group;
                State = state;
            }
        }

        /// <summary>
        /// A private struct to keep track of switch presses relevant to anything other than <see cref="ScanType.Inverse"/>
        /// scanning.
        /// </summary>
        private struct SwitchState
        {
            /// <summary>Gets a UI_SWITCH struct representing the switch state.</summary>
            public SwitchInfo SwitchInfo { get; }

            /// <summary>Gets the tick (in milliseconds) at which the switch was press.</summary>
            public int SwitchPressTick { get; }

            public SwitchState(SwitchInfo switchInfo, int switchPressTick)
            {
                SwitchInfo = switchInfo;
                SwitchPressTick = switchPressTick;
            }
        }

        /// <summary>
        /// The internal type used when an up-level scan location needs to be representd, i.e. when the user cascades
        /// down into a sub menu and needs to return to the main menu.
        /// </summary>
        protected class UpLevelScanItem : IAccessibilitySelectable
        {
            private readonly ScanningAccessMethod _owner;
            private readonly BritezaAccessRect _proposedBounds;

            /// <summary>
            /// Construct an instance of this object.
            /// </summary>
            /// <param name="owner">Owning access method.</param>
            /// <param name="proposedBounds">
            /// The computed bounds of the item, which may differ depending on the element's location in the
            /// original scan model. If it does, the item is 'flipped' to the parent group's side as defined by the underlying model.
            /// </param>
            public UpLevelScanItem(ScanningAccessMethod owner, BritezaAccessRect proposedBounds)
            {
                _owner = owner;
                _proposedBounds = proposedBounds;
            }

            #region IAccessibilityItem implementation

            /// <inheritdoc />
            public BritezaAccessRect AccessibilityBounds { get; set; }

            /// <inheritdoc />
            public AccessibilityState AccessibilityState => AccessibilityState.Active;

            /// <inheritdoc />
            public bool CaregiverAccessible => false;

            /// <inheritdoc />
            public bool PauseAccessible => false;

            /// <inheritdoc />
            public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
            {
                _owner.ScanMenuDelegate?.PlayAccessibilityCue(ScanMenuItem.Up, options, finished);
            }

            /// <inheritdoc />
            public void AccessibilityHighlight(HighlightInfo highlightInfo)
            {
                // Highlighting uses the proposed bounds passed to the constructor, not
                // AccessibilityBounds.
                _owner.ScanMenuDelegate.AccessibilityHighlight(ScanMenuItem.Up, highlightInfo, _proposedBounds);
            }

            /// <inheritdoc />
            public void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
            {
                // Pops the state before notifying the delegate and running the callback, so the
                // scan is already back at the parent level.
                _owner.OnMenuEvent(ScanMenuItem.Up);
                _owner.ScanMenuDelegate?.AccessibilitySelect(ScanMenuItem.Up);
                postSelectionAction?.Invoke();
            }

            #endregion
        }

        #region helper enumerations/classes

        /// <summary>An abstraction for representing scan state changes.</summary>
        private enum ScanState
        {
            None = 0,
            Chains,
            ChainItems,
            Select
        }

        #endregion

        /// <summary>
        /// Abstraction for a function to discern whether a given scan location should be skipped based on an
        /// external condition laid down by optional client implementation.
        /// </summary>
        private delegate bool ShouldSkip(int idx);

        /// <summary>
        /// An enumeration to represent actions that may occur in response to switch events of a given <see cref="ScanType"/>.
        /// </summary>
        private enum SwitchAction
        {
            None = 0,
            Advance,
            Select
        }
    }
}
