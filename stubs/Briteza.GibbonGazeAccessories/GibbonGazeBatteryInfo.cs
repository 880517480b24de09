// Stand-in for the I-110 (GibbonGaze) accessory hardware library: which battery value to read.
namespace Briteza.GibbonGazeAccessories
{
    public enum GibbonGazeBatteryInfo
    {
        Percentage
    }
}
