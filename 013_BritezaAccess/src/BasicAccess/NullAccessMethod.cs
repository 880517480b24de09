namespace Briteza.Access.BasicAccess
{
    /// <summary>
    ///     A null access method that combines the methods of the <seealso cref="IAccessMethod" />
    ///     and <seealso cref="IReactiveAccessMethod" />.
    /// </summary>
    public class NullAccessMethod : AccessMethodBase, IReactiveAccessMethod
    {
        #region Constructors

        /// <summary>
        ///     Instantiates a new instance of <see cref="NullAccessMethod" />.
        /// </summary>
        /// <param name="accessMethodType"> The <seealso cref="AccessMethodType" /> represented by the access method. </param>
        /// <param name="updateService"> The update service used to periodically update the access method. </param>
        /// <param name="cueService"> The cue service used to play custom audio cues. </param>
        public NullAccessMethod(AccessMethodType accessMethodType, IBritezaAccessUpdateService updateService, IBritezaAccessibilityCueService cueService)
            : base(accessMethodType, updateService, cueService, null)
        {
        }

        #endregion

        #region IAccessMethod Implementation

        /// <summary>
        ///     Starts the access method.
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        ///     Pauses the access method.
        /// </summary>
        public override void Pause()
        {
        }

        /// <summary>
        ///     Stops the access method.
        /// </summary>
        public override void Stop()
        {
        }

        #endregion

        #region IReactiveAccessMethod Implementation

        /// <summary>
        ///     Called when a switch event occurs.
        /// </summary>
        /// <param name="switchInfo"> The information about a switch event. </param>
        public override void OnSwitchEvent(SwitchInfo switchInfo)
        {
        }
        /// <summary>
        /// Every member here does nothing. Start, Pause and Stop leave State untouched, switch,
        /// pointer and screen notifications are dropped, and this class never starts updates
        /// itself. The base constructor always receives a null logger.
        /// </summary>
        public override void OnScreenModelNotification(ScreenModelNotification notification, IAccessibilityItem notifier)
        {
        }

        /// <summary>
        ///     Called when the mouse is pressed.
        /// </summary>
        /// <param name="selectable"> The item receiving the mouse press. (<seealso cref="IAccessibilitySelectable" />) </param>
        public void Press(IAccessibilitySelectable selectable)
        {
        }

        /// <summary>
        ///     Called when the mouse is released.
        /// </summary>
        /// <param name="selectable"> The item receiving the mouse release. (<seealso cref="IAccessibilitySelectable" />) </param>
        public void Release(IAccessibilitySelectable selectable)
        {
        }

        /// <summary>
        ///     Called when visual focus is moved to a new item.
        /// </summary>
        /// <param name="selectable"> The item receiving visual focus. (<seealso cref="IAccessibilitySelectable" />) </param>
        public void Move(IAccessibilitySelectable selectable)
        {
        }

        /// <summary>
        ///     Called when the access method is cancelled.
        /// </summary>
        public void Cancel()
        {
        }

        #endregion
    }
}
