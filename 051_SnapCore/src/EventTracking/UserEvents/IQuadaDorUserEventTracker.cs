namespace Snap.Core.EventTracking.UserEvents
{
    /// <summary>
    /// Reports the user's events to the user's online account.
    /// </summary>
    public interface IQuadaDorUserEventTracker
    {
        void TrackEvent(TrackedUserButtonActivationEvent userEvent);
    }
}
