namespace Snap.Core.Services
{
    /// <summary>
    /// What part of the editing context is about to change (see EditingContextChangeArgs).
    /// </summary>
    public enum EditingContextChangeType
    {
        Unknown,
        Mode,
        ButtonSelection,
        SettingsPanel,
        ButtonSettingsCategory,
        PageSettingsCategory,
        PageSetSettingsCategory,
        UserSettingsCategory,
        SystemSettingsCategory,
        EditorViewType,
        PageSet,
        AboutToChange,
    }
}
