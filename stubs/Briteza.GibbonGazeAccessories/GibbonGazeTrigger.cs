// Stand-in for the I-110 (GibbonGaze) accessory hardware library: a trigger input of the device.
namespace Briteza.GibbonGazeAccessories
{
    public enum GibbonGazeTrigger
    {
        Trigger1,
        Trigger2
    }
}
