namespace Snap.Core.Common
{
    /// <summary>
    /// What a Google Assistant command sends: the button's message, or the message window's text.
    /// </summary>
    public enum GoogleAssistantTextSource
    {
        Message,
        MessageWindow
    }
}
