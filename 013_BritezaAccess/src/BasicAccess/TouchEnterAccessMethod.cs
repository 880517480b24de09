/*
 * Selects an item on touch-down once it has been held for HoldTime milliseconds, or at once when
 * HoldTime is not positive. The input layer calls Press, Move and Release with the item under the
 * pointer. Press records the item and a press tick and turns on updates, and OnUpdate selects the
 * item when the hold has elapsed. A lift with ReleaseTime set opens a grace period in which
 * re-pressing the same item resumes the same hold. After a selection, DelayTime makes new touches
 * count for nothing; SoftCancel ends one attempt, and Cancel also clears the pressed state and the
 * delay.
 */
using System;

namespace Briteza.Access.BasicAccess
{
    public class TouchEnterAccessMethod : AccessMethodBase, IReactiveAccessMethod
    {
        /// <summary>
        /// The item being held or in its grace period; null when no attempt is running.
        /// </summary>
        private IAccessibilitySelectable _accessibilityItem;
        /// <summary>
        /// TickCount of the last selection; while nonzero, input is blocked until DelayTime has
        /// passed, which only the next Press checks.
        /// </summary>
        private int _delayTick;
        private bool _isPressed;
        /// <summary>
        /// TickCount when the hold began; OnUpdate measures HoldTime from it, and a re-press within
        /// the grace period keeps it.
        /// </summary>
        private int _pressTick;
        /// <summary>
        /// TickCount of a lift on the current item; while nonzero, the grace period runs and the
        /// hold is not counted.
        /// </summary>
        private int _releaseTick;

        public TouchEnterAccessMethod(IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
            : base(AccessMethodType.TouchEnter, updateService, cueService, logger)
        {
        }

        public int HoldTime { get; set; }
        public int ReleaseTime { get; set; }
        public int DelayTime { get; set; }

        private bool DelayInEffect => _delayTick != 0;

        /// <summary>
        /// Start and Pause set the state before clearing any attempt, while Stop clears first and
        /// then sets Stopped.
        /// </summary>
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
        }

        /// <summary>
        /// Only a Started or Paused method reacts to screen changes.
        /// </summary>
        public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
        {
            if (State != AccessMethodState.Started && State != AccessMethodState.Paused)
            {
                return;
            }

            // A start, opening or closing flag ends the current attempt but keeps the pressed flag
            // and the delay; because of the early return, an end flag in the same notification is
            // not seen.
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

            // Any end flag clears the mark, whether or not a start flag was seen first.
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
        /// Tracks the pointer while it is down. Sliding onto empty space ends the attempt but keeps
        /// the press, so sliding onto another item starts a fresh hold there through Press; staying
        /// on the same item does nothing.
        /// </summary>
        public void Move(IAccessibilitySelectable selectable)
        {
            if (!_isPressed || DelayInEffect)
            {
                return;
            }

            // The filtered result may be null, which the checks below handle.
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
        /// Begins or resumes a hold on the item under the pointer, or selects at once when HoldTime
        /// is not positive.
        /// </summary>
        public void Press(IAccessibilitySelectable selectable)
        {
            selectable = MaybeFilterAccessibilitySelectable(selectable);

            // The delay ends lazily here: with DelayTime 500 and a selection at tick 10000,
            // presses before 10500 are ignored, and the first press at or after it clears the
            // delay and goes on.
            if (_delayTick != 0)
            {
                if (Environment.TickCount - _delayTick >= DelayTime)
                {
                    _delayTick = 0;
                }
                else
                {
                    return;
                }
            }

            _isPressed = true;

            // A different item ends the old attempt, which also zeroes both ticks, so the branches
            // below see a fresh start.
            if (selectable != _accessibilityItem)
            {
                SoftCancel();
            }

            _accessibilityItem = selectable;

            // _isPressed stays true, so a later Move onto an item can still start a hold.
            if (_accessibilityItem == null)
            {
                return;
            }

            // Fresh hold: highlight the item and turn on updates so OnUpdate can select it after
            // HoldTime.
            if (HoldTime > 0 && _releaseTick == 0)
            {
                _pressTick = Environment.TickCount;
                _accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
                MaybeStartUpdates();
            }
            else if (HoldTime > 0 && _releaseTick != 0)
            {
                // A re-press of the same item within the grace period keeps the original press
                // tick: with HoldTime 1000, a press at 0, a lift at 400 and a re-press at 600
                // select at 1000.
                _accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary));
                _releaseTick = 0;
            }
            else
            {
                // With HoldTime zero or less, the item is selected on touch-down.
                SelectItem(_accessibilityItem);
            }
        }

        /// <summary>
        /// Ignored during the post-selection delay.
        /// </summary>
        public void Release(IAccessibilitySelectable selectable)
        {
            if (DelayInEffect)
            {
                return;
            }

            selectable = MaybeFilterAccessibilitySelectable(selectable);

            _isPressed = false;

            // Lifting over another item ends the attempt.
            if (selectable != _accessibilityItem)
            {
                SoftCancel();
                return;
            }

            // With ReleaseTime set, the highlight and updates stay on while OnUpdate waits out the
            // grace period; otherwise the attempt ends on the lift.
            if (ReleaseTime > 0)
            {
                _releaseTick = Environment.TickCount;
            }
            else
            {
                SoftCancel();
            }
        }

        /// <summary>
        /// Full reset, used on start, pause, stop and after a selection; unlike SoftCancel, it also
        /// clears the pressed flag and the delay.
        /// </summary>
        public void Cancel()
        {
            _isPressed = false;
            _delayTick = 0;

            SoftCancel();
        }

        /// <summary>
        /// While a grace period runs, the hold is not counted, and once it has lasted ReleaseTime
        /// the attempt ends; otherwise the item is selected when HoldTime has passed since
        /// _pressTick.
        /// </summary>
        protected override void OnUpdate()
        {
            int now = Environment.TickCount;

            if (_releaseTick != 0 && now - _releaseTick >= ReleaseTime)
            {
                SoftCancel();
            }
            else if (_releaseTick == 0 && now - _pressTick >= HoldTime)
            {
                SelectItem(_accessibilityItem);
            }
        }

        /// <summary>
        /// Selects with animation and then resets; the delay tick is set after Cancel because
        /// Cancel zeroes it.
        /// </summary>
        private void SelectItem(IAccessibilitySelectable item)
        {
            if (item == null)
            {
                return;
            }

            item?.AccessibilitySelect(true);
            Cancel();

            if (DelayTime > 0)
            {
                _delayTick = Environment.TickCount;
            }
        }

        /// <summary>
        /// Ends one attempt by turning off updates and clearing both ticks and the item's
        /// highlight, but leaves _isPressed and the delay as they are.
        /// </summary>
        private void SoftCancel()
        {
            StopUpdates();

            _pressTick = 0;
            _releaseTick = 0;

            _accessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.None));
            _accessibilityItem = null;
        }
    }
}
