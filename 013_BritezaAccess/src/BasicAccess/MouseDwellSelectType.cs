/*
 * Two mouse-dwell select modes with explicit values 0 and 1.
 */
namespace Briteza.Access.BasicAccess
{
    public enum MouseDwellSelectType
    {
        Dwell = 0,
        Switch = 1,
    }
}
