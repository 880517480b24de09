// Stand-in for the I-110 (GibbonGaze) accessory hardware library: the unit of a temperature reading.
namespace Briteza.GibbonGazeAccessories
{
    public enum GibbonGazeTemperatureUnit
    {
        Celsius,
        Fahrenheit
    }
}
