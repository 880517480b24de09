/*
 * Selects an item when the finger lifts, once it has been held for HoldTime milliseconds. Press
 * highlights the item as Secondary and turns on updates; OnUpdate marks the item ready and makes
 * it Primary after the hold, and Release selects only a ready item. ReleaseTime lets a lift on an
 * unready item be undone by re-pressing the same item. During DelayTime after a selection, touches
 * are ignored, and OnUpdate ends the delay and presses any item still held. UseAudioFeedback adds
 * descriptive cues on press and stops feedback on cancel.
 */
using System;

namespace Briteza.Access.BasicAccess
{
    public class TouchExitAccessMethod : AccessMethodBase, IReactiveAccessMethod
    {
        /// <summary>
        /// The item under the pressed pointer; it is also stored during the delay so OnUpdate can
        /// press it when the delay ends.
        /// </summary>
        private IAccessibilitySelectable _accessibilityItem;
        /// <summary>
        /// TickCount of the last selection; nonzero while the post-selection delay runs, and
        /// OnUpdate ends it.
        /// </summary>
        private int _delayTick;
        private bool _isPressed;
        /// <summary>
        /// TickCount when the hold began; it is kept across a re-press within the grace period.
        /// </summary>
        private int _pressTick;
        /// <summary>
        /// Set once the item has been held long enough; Release selects only while it is true.
        /// </summary>
        private bool _readyToSelect;
        /// <summary>
        /// TickCount of a lift on an unready item; nonzero while the grace period runs.
        /// </summary>
        private int _releaseTick;

        public TouchExitAccessMethod(IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
            : base(AccessMethodType.TouchExit, updateService, cueService, logger)
        {
        }

        public int HoldTime { get; set; }

        public int ReleaseTime { get; set; }

        public int DelayTime { get; set; }

        /// <summary>
        /// Adds a descriptive cue on press and a feedback stop in SoftCancel.
        /// </summary>
        public bool UseAudioFeedback { get; set; }

        private bool DelayInEffect => _delayTick != 0;

        public override void Start()
        {
            State = AccessMethodState.Started;
            Cancel();
        }

        public override void Pause()
        {
            State = AccessMethodState.Paused;
            Cancel();
        }

        public override void Stop()
        {
            Cancel();
            State = AccessMethodState.Stopped;
        }

        public override void OnSwitchEvent(SwitchInfo switchInfo)
        {
            // This access method doesn't need input from switches
        }

        /// <summary>
        /// A start, opening or closing flag ends the attempt and marks a change in progress,
        /// returning early; an end flag clears the mark.
        /// </summary>
        public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
        {
            if (State != AccessMethodState.Started && State != AccessMethodState.Paused)
            {
                return;
            }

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

        /// <summary>
        /// Unlike the touch-enter method, Move is not blocked by the delay, so sliding onto a new
        /// item during the delay stores it for OnUpdate to press later.
        /// </summary>
        public void Move(IAccessibilitySelectable selectable)
        {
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
                SoftCancel();
                return;
            }

            if (selectable != _accessibilityItem)
            {
                SoftCancel();
                Press(selectable);
            }
        }

        /// <summary>
        /// Stores the item even during the delay, then returns without highlighting it.
        /// </summary>
        public void Press(IAccessibilitySelectable selectable)
        {
            selectable = MaybeFilterAccessibilitySelectable(selectable);

            _isPressed = true;

            if (selectable != _accessibilityItem)
            {
                SoftCancel();
            }

            _accessibilityItem = selectable;

            if (_accessibilityItem == null)
            {
                return;
            }

            // Ignore touches while we're in the post-selection delay
            if (DelayInEffect)
            {
                return;
            }

            // Fresh hold: the item stays Secondary until OnUpdate marks it ready after HoldTime.
            if (HoldTime > 0 && _releaseTick == 0)
            {
                MaybeStartUpdates();

                _pressTick = Environment.TickCount;
                _accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Secondary));

                if (UseAudioFeedback)
                {
                    _accessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions.Descriptive, null);
                }
            }
            else if (HoldTime > 0 && _releaseTick != 0)
            {
                // A re-press of the same item in the grace period keeps the original press tick;
                // the Primary highlight returns only if the hold had already finished.
                _releaseTick = 0;

                if (_readyToSelect)
                {
                    _accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
                }
            }
            else
            {
                // With HoldTime zero or less, the item is ready at once, so the next Release
                // selects it.
                _readyToSelect = true;
                _accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));

                if (UseAudioFeedback)
                {
                    _accessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions.Descriptive, null);
                }
            }
        }

        /// <summary>
        /// Selection happens here, on the lift, and only for a ready item.
        /// </summary>
        public void Release(IAccessibilitySelectable selectable)
        {
            selectable = MaybeFilterAccessibilitySelectable(selectable);

            _isPressed = false;

            // A lift during the delay or over another item ends the attempt without selecting.
            if (DelayInEffect || selectable != _accessibilityItem)
            {
                SoftCancel();
                return;
            }

            if (_readyToSelect)
            {
                // Selects without animation. SoftCancel runs before the delay is set, so it still
                // turns off updates, and updates then restart to time the delay.
                _accessibilityItem?.AccessibilitySelect(false);
                SoftCancel();

                if (DelayTime > 0)
                {
                    _delayTick = Environment.TickCount;
                    MaybeStartUpdates();
                }
            }
            else if (ReleaseTime > 0)
            {
                // The item is not yet ready, so a grace period opens: with HoldTime 500 and
                // ReleaseTime 200, a lift at 300 followed by a re-press before 500 continues the
                // hold, and with no re-press the attempt ends at 500.
                _releaseTick = Environment.TickCount;
            }
            else
            {
                // With no grace period, lifting before the hold finishes ends the attempt.
                SoftCancel();
            }
        }

        /// <summary>
        /// Clears the pressed flag and the delay before SoftCancel, so SoftCancel sees no delay and
        /// turns off updates.
        /// </summary>
        public void Cancel()
        {
            _isPressed = false;
            _delayTick = 0;

            SoftCancel();
        }

        /// <summary>
        /// Checks run in order: delay expiry, then grace-period expiry, then hold completion; only
        /// the first matching branch runs on each update.
        /// </summary>
        protected override void OnUpdate()
        {
            int now = Environment.TickCount;

            if (_delayTick != 0)
            {
                if (now - _delayTick >= DelayTime)
                {
                    StopUpdates();
                    _delayTick = 0;

                    // A touch that landed during the delay and is still down now starts its hold.
                    if (_accessibilityItem != null && _isPressed)
                    {
                        Press(_accessibilityItem);
                    }
                }
            }
            else if (_releaseTick != 0 && now - _releaseTick >= ReleaseTime)
            {
                SoftCancel();
            }
            else if (!_readyToSelect && now - _pressTick >= HoldTime)
            {
                // If the finger is lifted, the item becomes ready but stays unhighlighted and
                // updates keep running, so the grace period can still expire or a re-press can
                // show Primary.
                _readyToSelect = true;

                if (_releaseTick == 0)
                {
                    _accessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
                    // While the item is held, nothing more needs timing; the selection waits for
                    // Release.
                    StopUpdates();
                }
            }
        }

        /// <summary>
        /// Ends one attempt but keeps _isPressed and the delay; updates keep running during a delay
        /// so its countdown survives.
        /// </summary>
        private void SoftCancel()
        {
            if (UseAudioFeedback)
            {
                MaybeStopFeedback();
            }

            if (!DelayInEffect)
            {
                StopUpdates();
            }

            _readyToSelect = false;
            _pressTick = 0;
            _releaseTick = 0;

            _accessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
            _accessibilityItem = null;
        }
    }
}
