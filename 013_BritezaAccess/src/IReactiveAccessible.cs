/*
 * Exposes an element's selectable for passing to reactive access methods.
 */
namespace Briteza.Access
{
    public interface IReactiveAccessible
    {
        IAccessibilitySelectable AccessibilitySelectable { get; }
    }
}
