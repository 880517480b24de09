namespace PelteMex.Rubicon.Identity
{
    /// <summary>
    /// How the screen shows an eye-tracking dwell as it runs; a shrinking dot is the default.
    /// </summary>
    public enum EyeTrackingFeedbackType
    {
        ShrinkingDot
    }
}
