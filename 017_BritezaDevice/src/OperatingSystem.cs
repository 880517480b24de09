namespace Briteza.Device
{
    /// <summary>
    /// Within Briteza.Device this name takes precedence over System.OperatingSystem, even where
    /// System is imported.
    /// </summary>
    public enum OperatingSystem
    {
        Windows = 0,
        iOS = 1,
        Android = 2
    }
}
