// Stand-in for the I-110 (GibbonGaze) accessory hardware library: a button of the device.
namespace Briteza.GibbonGazeAccessories
{
    public enum GibbonGazeButton
    {
        Button1,
        Button2,
        Button3,
        Button4
    }
}
