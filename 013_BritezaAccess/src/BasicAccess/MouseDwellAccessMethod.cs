using System;

namespace Briteza.Access.BasicAccess
{
    /// <summary>
    ///     A basic mouse dwell access method.
    /// </summary>
    public class MouseDwellAccessMethod : AccessMethodBase, IReactiveAccessMethod
    {
        #region Instance Variables

        private IAccessibilitySelectable _accessibilityItem;

        /// <summary>
        /// Environment.TickCount when the current dwell began, or 0 when no dwell is running.
        /// </summary>
        private int _dwellStartTick;

        /// <summary>
        /// While set, Move is ignored, so the highlighted item and the dwell timer stay fixed until
        /// Release or Cancel.
        /// </summary>
        private bool _isPressed;

        #endregion

        #region Constructors

        /// <summary>
        ///     Instantiates a new instance of <see cref="MouseDwellAccessMethod" />.
        /// </summary>
        /// <param name="updateService"> The update service used to periodically update the access method. </param>
        /// <param name="cueService"> The cue service used to play custom audio cues. </param>
        /// <param name="logger"> An optional debug logger for logging the access method. </param>
        public MouseDwellAccessMethod(IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService, ILog logger = null)
            : base(AccessMethodType.MouseDwell, updateService, cueService, logger)
        {
            // DwellTime is compared with Environment.TickCount differences, so it is in
            // milliseconds. The default selects after a one-second dwell.
            DwellTime = 1000;
            SelectType = MouseDwellSelectType.Dwell;
        }

        #endregion

        #region MouseDwellAccessMethod Behavior

        /// <summary>
        ///     Should audio feedback be played when an item is highlighted?
        /// </summary>
        public Boolean UseAudioFeedback { get; set; }

        /// <summary>
        ///     The amount of elapsed time required to perform a selection (usually in milliseconds).
        /// </summary>
        public Int32 DwellTime { get; set; }

        /// <summary>
        ///     The type of selection used by the access method.
        /// </summary>
        public MouseDwellSelectType SelectType { get; set; }

        #endregion

        #region IAccessMethod Implementation

        /// <summary>
        ///     Starts the access method.
        /// </summary>
        public override void Start()
        {
            // Cancel runs after the state is set, so every start begins with no item, no highlight
            // and no press held.
            State = AccessMethodState.Started;
            Cancel();
        }

        /// <summary>
        ///     Pauses the access method.
        /// </summary>
        public override void Pause()
        {
            State = AccessMethodState.Paused;
            Cancel();
        }

        /// <summary>
        ///     Stops the access method.
        /// </summary>
        public override void Stop()
        {
            Cancel();
            State = AccessMethodState.Stopped;
        }

        #endregion

        #region IReactiveAccessMethod Implementation

        /// <summary>
        ///     Called when a switch event occurs.
        /// </summary>
        /// <param name="switchInfo"> The information about a switch event. </param>
        public override void OnSwitchEvent(SwitchInfo switchInfo)
        {
            //Certain access methods are only designed for certain types of input peripherals.
            //In this case, we only respond to connected switches.
            if (switchInfo.Id != 1 || !switchInfo.Pressed || SelectType != MouseDwellSelectType.Switch)
            {
                return;
            }
            Select();
        }
        /// <summary>
        /// Start flags cancel the dwell only when no screen change is already running. The return
        /// means end flags in that same notification are not read. Any end flag clears the flag. A
        /// stopped method ignores every notification.
        /// </summary>
        public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
        {
            if (State == AccessMethodState.Started || State == AccessMethodState.Paused)
            {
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
                        Cancel();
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

        }

        /// <summary>
        ///     Called when visual focus is moved to a new item.
        /// </summary>
        /// <param name="selectable"> The item receiving visual focus. (<seealso cref="IAccessibilitySelectable" />) </param>
        public void Move(IAccessibilitySelectable selectable)
        {
            //Trying to manage the dwell timer when the mouse was pressed is very problematic.
            if (_isPressed)
            {
                return;
            }
            //If the last selected region is now filtered, deselect it.
            selectable = MaybeFilterAccessibilitySelectable(selectable);
            //If selectable is null we do not want to dwell.
            if (selectable == null && _accessibilityItem == null)
            {
                return;
            }
            else if (selectable == null && _accessibilityItem != null)
            {
                //Make sure we also unhighlight any selection and stop any active audio feedback.
                SoftCancel();
                // Leaving an item for an empty area drops it, so coming back restarts the dwell
                // from zero.
                return;
            }
            //We only update information if the visually focused element changes.
            if (selectable != _accessibilityItem)
            {
                //Make sure we also unhighlight any selection and stop any active audio feedback.
                SoftCancel();
                _accessibilityItem = selectable;
                if (_accessibilityItem == null)
                {
                    return;
                }
                // Only Dwell mode runs the timer. In Switch mode the item is only highlighted and
                // waits for a switch press.
                if (SelectType == MouseDwellSelectType.Dwell)
                {
                    // The item is compared by reference, so further moves within the same item
                    // keep this start tick.
                    _dwellStartTick = Environment.TickCount;
                    MaybeStartUpdates();
                }
                _accessibilityItem.AccessibilityHighlight(new HighlightInfo(HighlightState.Primary, HighlightOptions.None));

                //Play optional audio feeback.
                if (UseAudioFeedback)
                {
                    _accessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions.Descriptive);
                }
            }
        }

        /// <summary>
        ///     Called when the mouse is pressed.
        /// </summary>
        /// <param name="selectable"> The item receiving the mouse press. (<seealso cref="IAccessibilitySelectable" />) </param>
        public void Press(IAccessibilitySelectable selectable)
        {
            _isPressed = true;
        }

        /// <summary>
        ///     Called when the mouse is released.
        /// </summary>
        /// <param name="selectable"> The item receiving the mouse release. (<seealso cref="IAccessibilitySelectable" />) </param>
        public void Release(IAccessibilitySelectable selectable)
        {
            _isPressed = false;
        }

        /// <summary>
        ///     Called when the access method is cancelled.
        /// </summary>
        public void Cancel()
        {
            // Unlike Select, this drops the item and clears the press flag, so the next Move to
            // any item starts a fresh dwell.
            SoftCancel(true, true);
            _isPressed = false;
        }

        #endregion

        #region Utilities

        /// <summary>
        ///     Called over time so that the access method can respond appropriately.
        /// </summary>
        protected override void OnUpdate()
        {
            if (SelectType != MouseDwellSelectType.Dwell)
            {
                return;
            }
            //We only perform a selection if we've been dwell long enough.
            if (Environment.TickCount - _dwellStartTick >= DwellTime)
            {
                // In the default unchecked context, the int subtraction stays correct when
                // TickCount wraps. Example: with a start tick of 5000 and DwellTime 1000,
                // selection happens at tick 6000 or later.
                Select();
            }
        }

        /// <summary>
        ///     Soft cancels the access method.
        /// </summary>
        /// <param name="clearCurrentItem"> Should we clear the currently visually focused item? </param>
        /// <param name="unHighlight"> Should the current item be unhighlighted? </param>
        private void SoftCancel(Boolean clearCurrentItem = true, Boolean unHighlight = true)
        {
            //If we were using audio feedback then we should stop it.
            if (UseAudioFeedback)
            {
                MaybeStopFeedback();
            }
            //Since we're no longer tracking an accessibility item we stop updating.
            StopUpdates();
            // Updates always stop here, so one dwell gives one selection until a Move starts
            // updates again.
            if (unHighlight)
            {
                _accessibilityItem?.AccessibilityHighlight(new HighlightInfo(HighlightState.None, HighlightOptions.None));
            }
            if (clearCurrentItem)
            {
                _accessibilityItem = null;
            }
            _dwellStartTick = 0;
        }

        /// <summary>
        ///     Performs a selection.
        /// </summary>
        private void Select()
        {
            _accessibilityItem?.AccessibilitySelect(true, null);
            // The current item is kept, so staying on it never selects again; the pointer has to
            // leave and return. Switch mode also keeps the highlight, so repeated presses select
            // the same item.
            SoftCancel(false, SelectType != MouseDwellSelectType.Switch);
        }

        #endregion
    }
}
