/*
 * Access method driven by pointer input: Press, Move and Release receive the item under the
 * pointer, and Cancel resets; both touch methods implement it.
 */
namespace Briteza.Access
{
    public interface IReactiveAccessMethod : IAccessMethod
    {
        void Press(IAccessibilitySelectable selectable);
        void Release(IAccessibilitySelectable selectable);
        void Move(IAccessibilitySelectable selectable);
        void Cancel();
    }
}
