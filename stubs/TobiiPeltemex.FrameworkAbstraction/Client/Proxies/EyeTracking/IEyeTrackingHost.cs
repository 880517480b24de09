// Stand-in for the Framework Abstraction client SDK: the connected eye tracker and its engine.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking
{
    public interface IEyeTrackingHost
    {
        EngineType EngineType { get; }

        IEyeTracker EyeTracker { get; }

        ICalibration Calibration { get; }
    }
}
