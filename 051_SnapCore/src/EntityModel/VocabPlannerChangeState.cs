/*
 * Marks the start or end of a vocab planner change.
 */
namespace Snap.Core.EntityModel
{
    public enum VocabPlannerChangeState
    {
        ChangeStarted,
        ChangeEnded
    }
}
