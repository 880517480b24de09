namespace Snap.Core.Services
{
    /// <summary>
    /// Every query takes the OffscreenButton in question; the settable User supplies the per-user
    /// context for them.
    /// </summary>
    public interface IOffscreenButtonHandler
    {
        IUser User { get; set; }
        void HandleAccessibleEvent(OffscreenButton button);
        bool IsButtonEnabled(OffscreenButton button);
        /// <summary>
        /// Returns whether the user has respond to the services that handles this button specific to pausing.
        /// Note: This method ust returns whether the pause-specific criteria are met. IsButtonEnabled still
        /// needs to be checked in order to determine if the pause is accessible
        /// </summary>
        bool IsPauseAccessible(OffscreenButton button);
        /// <summary>
        /// Returns a bool result rather than nothing.
        /// </summary>
        bool PlaySelectionFeedbackSound(OffscreenButton button);
    }
}
