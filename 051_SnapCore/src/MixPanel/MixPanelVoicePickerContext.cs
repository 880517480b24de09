namespace Snap.Core.MixPanel
{
    /// <summary>
    /// Where the voice picker was opened from, reported with voice picker events.
    /// </summary>
    public enum MixPanelVoicePickerContext
    {
        UserSpeakingVoiceSettings,
        LanguageSpecificVoicesSettings,
        AccessMethodFeedback,
        NewUserWizard
    }
}
