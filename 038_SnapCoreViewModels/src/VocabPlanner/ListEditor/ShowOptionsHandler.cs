/*
 * Callback signature for showing options on a given vocab list view model.
 */
namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public delegate void ShowOptionsHandler(VocabListViewModel vocabListViewModel);
}
