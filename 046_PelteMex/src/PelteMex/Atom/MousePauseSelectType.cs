namespace PelteMex.Atom
{
    /// <summary>
    /// How the mouse-pause input method selects: by resting on an item, or by an external switch
    /// while pointing at it.
    /// </summary>
    public enum MousePauseSelectType
    {
        Pause,
        ExternalSwitch
    }
}
