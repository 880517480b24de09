namespace Snap.Core.Services
{
    /// <summary>
    /// Gives the eye tracker the program works with (a stand-in when there is none).
    /// </summary>
    public interface IEyeTrackingProvider
    {
        IEyeControlWrapper GetOrCreateEyeTracker();
    }
}
