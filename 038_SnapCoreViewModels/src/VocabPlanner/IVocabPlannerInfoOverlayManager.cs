/*
 * Contract for anything able to display the vocab planner's info overlay.
 */
namespace Snap.Core.ViewModels.VocabPlanner
{
    public interface IVocabPlannerInfoOverlayManager
    {
        void ShowInfoOverlay();
    }
}
