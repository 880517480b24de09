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
        Preactivation,
        Action,
        Highlighted,
        Selected,
        Unselected,
    }
}
