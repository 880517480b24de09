/*
 * A group that supplies proposed bounds for an up-level scan item.
 */
namespace Briteza.Access
{
    public interface IScanMenuAwareAccessibilityGroup : IAccessibilityGroup
    {
        BritezaAccessRect ProposedUpLevelScanItemBounds { get; }
    }
}
