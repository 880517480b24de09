namespace Briteza.Access
{
    /// <summary>
    /// Active is the default value, being the first member.
    /// </summary>
    public enum AccessibilityState
    {
        Active,
        Inactive,
        Visible,
        Excluded,
    }
}
