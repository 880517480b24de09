// Stand-in for the I-110 (GibbonGaze) accessory hardware library: a button LED of the device.
namespace Briteza.GibbonGazeAccessories
{
    public enum GibbonGazeLed
    {
        Button1,
        Button2,
        Button3,
        Button4
    }
}
