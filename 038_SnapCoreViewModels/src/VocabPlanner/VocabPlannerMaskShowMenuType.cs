/*
 * Menu choices for a vocab planner mask: add show or remove mask.
 */
namespace Snap.Core.ViewModels.VocabPlanner
{
    public enum VocabPlannerMaskShowMenuType
    {
        AddShow,
        RemoveMask
    }
}
