namespace Snap.Core.Common
{
    /// <summary>
    /// The sections of the button editor.
    /// </summary>
    public enum ButtonEditorCategory
    {
        None,
        Content,
        Appearance,
        Link,
        AccessSettings,
        Preferences,
        PowerUser
    }
}
