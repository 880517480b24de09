namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate raised when the availability of the secondary display changes.
    /// </summary>
    /// <param name="displayAvailable">true if the display is available</param>
    /// <param name="display">the secondary display</param>
    public delegate void SecondaryDisplayAvailabilityChanged(bool displayAvailable, ISnapSecondaryDisplayAsync display);

    /// <summary>
    /// Pixel formats of the secondary display.
    /// </summary>
    public enum SecondaryDisplayColorType
    {
        /// <summary>
        /// Names give channel order and bits per channel: Rgb565 and Argb4444 use 16 bits per
        /// pixel, the 8888 formats 32.
        /// </summary>
        Rgb565 = 0,
        Argb4444 = 1,
        Rgba8888 = 2,
        Bgra8888 = 3,
        BlueOnWhite = 4,
    }

    /// <summary>
    /// How the secondary display is indicated.
    /// </summary>
    public enum SecondaryDisplayIndicatorStyle
    {
        /// <summary>
        /// Not a flags enum; only one style applies at a time.
        /// </summary>
        Mirror = 0,
        Icon = 1
    }

    /// <summary>
    /// When the secondary display is updated.
    /// </summary>
    public enum SecondaryDisplayMode
    {
        /// <summary>
        /// UpdateOnTyping is zero and so is the default of an unset field.
        /// </summary>
        UpdateOnTyping = 0,
        UpdateOnSpeaking = 1,
        /// <summary>
        /// The controller's name for UpdateOnTyping: the whole sentence is shown at once as it
        /// changes.
        /// </summary>
        SentenceSymbolicBased = UpdateOnTyping,
        /// <summary>
        /// The partner window's name for UpdateOnSpeaking: the spoken text, a single line
        /// centred, as the controller renders it in that mode.
        /// </summary>
        WordByWord = UpdateOnSpeaking,
    }

    /// <summary>
    /// The state of the secondary display.
    /// </summary>
    public enum SecondaryDisplayState
    {
        /// <summary>
        /// Idle is zero and so is the default of an unset field.
        /// </summary>
        Idle = 0,
        Composing = 1,
        Speaking = 2,
        PostSpeech = 3
    }
}
