namespace Snap.Core.Common;

/// <summary>
/// The live state a button shows in place of fixed content (time, volume, battery...).
/// </summary>
public enum ActiveContentType
{
    None,
    AccessItConnectionStatus,
    AccessMethod,
    AccessMethodPauseState,
    AccessTime,
    BatteryLevel,
    ChatMode,
    CurrentBoardmakerActivity,
    Date,
    DayOfTheWeek,
    DesktopAccessState,
    FeedbackMuteUnmute,
    FeedbackVolume,
    MessageWindowRedoState,
    MessageWindowUndoState,
    PartnerWindowBrightness,
    PartnerWindowPowerState,
    SpeakingState,
    SpeechMuteUnmute,
    SpeechVolume,
    Time,
    VocabularyPlannerState,
    Year,
    Mixed
}
