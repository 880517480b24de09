namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Raised with the settings whose values changed.
    /// </summary>
    public delegate void EyeTrackingSettingsChangedHandler(EyeTrackingSettings settings);
}
