namespace Snap.Core.Services
{
    /// <summary>
    /// Delivers a gaze point from the eye tracker.
    /// </summary>
    public delegate void GazePointAvailable(GazePoint gazePoint);
}
