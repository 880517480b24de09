namespace Briteza.Access
{
    /// <summary>
    /// Active is the default value, being the first member.
    /// </summary>
    public enum AccessibilityState
    {
        Active,
        Inactive,

        // The names the WinUI views read: in the access model, or left out of it.
        Visible = Active,
        Excluded = Inactive,
        // The copy-to views' name for the state the core's views also report: in the model.
        None = Active,
    }
}
