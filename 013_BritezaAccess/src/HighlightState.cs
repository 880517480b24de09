namespace Briteza.Access
{
    /// <summary>
    /// The touch methods clear with None and show Secondary or Primary.
    /// </summary>
    public enum HighlightState
    {
        None,
        Secondary,
        Primary,
        Primed,

        // The names the WinUI highlight and the offscreen buttons' lights read for these states.
        Preactivation = Primary,
        Selected = Primary,
        Action = Secondary,
        Highlighted = Secondary,
        Unselected = None,
    }
}
