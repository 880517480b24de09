// Stand-in for the Tobii interaction library (device SDK): result of an update; negative values are fatal.
namespace Tobii.InteractionLib
{
    public enum Result
    {
        Ok = 0,
        DeviceNotConnected = 1
    }
}
