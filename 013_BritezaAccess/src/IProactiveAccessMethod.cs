/*
 * Takes the root group of the accessibility model through SetRootGroup.
 */
namespace Briteza.Access
{
    public interface IProactiveAccessMethod
    {
        void SetRootGroup(IAccessibilityGroup rootGroup);
    }
}
