namespace Snap.Core.MixPanel
{
    /// <summary>
    /// Contains constants for MixPanel event names.
    /// </summary>
    public static class MixPanelEvents
    {
        /// <summary>
        /// The event name for when the application is navigated to.
        /// </summary>
        /// <remarks>
        /// This is tracked as a more universally useful way of the "app opened" event. It is not unusual for an app to be kept in the background for
        /// an extended period of time, so tracking events like that as a way of identifying how long a user spent actively vs passively using the app
        /// is not a good measurement.
        ///
        /// Using active user tracking combined with what apps the user has navigated to should result in a much more accurate tracking.
        /// </remarks>
        public static readonly string ApplicationStarted = "open_app";

        /// <summary>
        /// The event name for when an adaptive button is activated.
        /// </summary>
        public static readonly string AdaptiveButtonActivated = "adaptive_button_activation";

        /// <summary>
        /// The event name for hardware accessory connection changes.
        /// </summary>
        public static readonly string HardwareAccessoryConnectionChanged = "hardware_accessory_connection_changed";

        /// <summary>
        /// The event name for when the YouTube player is opened.
        /// </summary>
        public static readonly string YoutubePlayerOpened = "youtube_player_opened";

        /// <summary>
        /// The event name for tracking time spent in the YouTube player.
        /// </summary>
        public static readonly string YoutubePlayerTimeSpent = "youtube_player_time_spent";

        /// <summary>
        /// The event name for when the voice picker is opened.
        /// </summary>
        public static readonly string VoicePickerOpened = "voice_picker_opened";

        /// <summary>
        /// The event name for when a voice is selected in the voice picker.
        /// </summary>
        public static readonly string VoiceSelected = "voice_selected";

        /// <summary>
        /// The event name for when a user logs in or out of a voice engine account.
        /// </summary>
        public static readonly string VoiceAccount = "voice_account";

        /// <summary>
        /// The event name for when a new voice is installed.
        /// </summary>
        public static readonly string VoiceInstalled = "voice_installed";
    }
}
