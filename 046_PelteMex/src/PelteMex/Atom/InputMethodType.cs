namespace PelteMex.Atom
{
    /// <summary>
    /// Null (also written NULL or None) is plain touch without an input method object. The first
    /// six values match the player's own input method list.
    /// </summary>
    public enum InputMethodType
    {
        Null = 0,
        TouchEnter,
        TouchExit,
        Scanning,
        MousePause,
        GazeInteraction,
        Touch,
        OneSwitch,
        Joystick,
        DirectHighlight,
        TouchControl,
        NULL = Null,
        None = Null
    }
}
