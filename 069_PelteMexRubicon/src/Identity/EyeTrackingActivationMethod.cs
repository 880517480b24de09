namespace PelteMex.Rubicon.Identity
{
    /// <summary>
    /// How an eye-tracking user activates a target; dwelling on it is the default.
    /// </summary>
    public enum EyeTrackingActivationMethod
    {
        Dwell
    }
}
