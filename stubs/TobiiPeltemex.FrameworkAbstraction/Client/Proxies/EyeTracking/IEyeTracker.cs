// Stand-in for the Framework Abstraction client SDK: the eye tracker device.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking
{
    public interface IEyeTracker
    {
        void SetIsEnabled(bool enabled);
    }
}
