/*
 * A group that is also a scan item itself, with StayInside and Passthrough flags.
 */
namespace Briteza.Access.BasicAccess
{
    public interface IScanGroup : IAccessibilityGroup, IScanGroupItem
    {
        bool StayInside { get; }
        bool Passthrough { get; }
    }
}
