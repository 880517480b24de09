/*
 * Five scan types, valued 0 to 4 in declaration order.
 */
namespace Briteza.Access.BasicAccess
{
    public enum ScanType
    {
        AutoScan,
        TwoSwitch,
        OneSwitch,
        OneSwitchDwell,
        Inverse,
    }
}
