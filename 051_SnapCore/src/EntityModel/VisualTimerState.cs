/*
 * Lists a visual timer's three states, with Idle as 0, the default.
 */
namespace Snap.Core.EntityModel
{
    public enum VisualTimerState
    {
        Idle,
        Running,
        Expired,
    }
}
