// Stand-in for the Framework Abstraction client SDK: starts the engine's calibration.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking
{
    public interface ICalibration
    {
        void Calibrate(string profileName, string returnUri);
    }
}
