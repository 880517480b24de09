/*
 * Scan menu items; Up, valued 0, is the only member.
 */
namespace Briteza.Access.BasicAccess
{
    public enum ScanMenuItem
    {
        Up,
    }
}
