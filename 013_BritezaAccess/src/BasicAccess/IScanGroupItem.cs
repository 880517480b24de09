/*
 * An accessibility item with a nullable custom scan order.
 */
namespace Briteza.Access.BasicAccess
{
    public interface IScanGroupItem : IAccessibilityItem
    {
        int? CustomScanOrder { get; }
    }
}
