namespace PelteMex.Rubicon.Identity
{
    /// <summary>
    /// The size of the eye-tracking feedback dot; small is the default.
    /// </summary>
    public enum EyeTrackingFeedbackDotSize
    {
        Small
    }
}
