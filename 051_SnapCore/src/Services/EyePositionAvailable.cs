namespace Snap.Core.Services
{
    /// <summary>
    /// Delivers the eyes' position from the eye tracker.
    /// </summary>
    public delegate void EyePositionAvailable(EyePosition eyePosition);
}
