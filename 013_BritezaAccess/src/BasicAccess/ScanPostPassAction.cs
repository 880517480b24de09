/*
 * What follows a scan pass: Reset is 0, Stop is 1.
 */
namespace Briteza.Access.BasicAccess
{
    public enum ScanPostPassAction
    {
        Reset,
        Stop,
    }
}
