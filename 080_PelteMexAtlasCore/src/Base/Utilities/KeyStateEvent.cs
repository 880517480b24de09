namespace PelteMex.AtlasCore.Base.Utilities
{
    /// <summary>
    /// The modifier keys held during an input event, as the script side reports them.
    /// </summary>
    public class KeyStateEvent
    {
        public bool CtrlKey { get; set; }
        public bool ShiftKey { get; set; }
        public bool AltKey { get; set; }
    }
}
