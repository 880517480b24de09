/*
 * Exposes the side bar labels view model for the vocab planner's tools.
 */
namespace Snap.Core.ViewModels.VocabPlanner
{
    public interface IVocabPlannerToolsManager
    {
        VocabPlannerSideBarLabelsViewModel VocabPlannerSideBarLabelsViewModel { get; }
    }
}
