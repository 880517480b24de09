namespace Snap.Core.Common
{
    /// <summary>
    /// What the editor's side panel shows. The five panels the mode list offers are numbered 1 to
    /// 5 in its order, as EditorPanelModeToIndexConverter reads them; Keyboard, Screen, PageSet and
    /// Scan name the same panels under the names the side panel and its callers use, and the panels
    /// after them are numbered on from 6.
    /// </summary>
    public enum EditorPanelMode
    {
        None,
        SystemSettings,
        UserSettings,
        PageSetSettings,
        Page,
        Buttons,
        Keyboard = Buttons,
        Screen = Page,
        PageSet = PageSetSettings,
        Scan = Page,
        UserSettingsVoiceDownload = 6,
        Message,
        Footer
    }
}
