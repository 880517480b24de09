namespace Snap.Core.Common
{
    /// <summary>
    /// What the editor's side panel shows.
    /// </summary>
    public enum EditorPanelMode
    {
        None,
        Buttons,
        Page,
        PageSet,
        PageSetSettings,
        UserSettings,
        UserSettingsVoiceDownload,
        SystemSettings,
        Keyboard,
        Scan,
        Screen,
        Message,
        Footer
    }
}
