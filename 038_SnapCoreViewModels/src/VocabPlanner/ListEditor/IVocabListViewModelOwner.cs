/*
 * Holds the current vocab list and shows options for a given list.
 */
namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public interface IVocabListViewModelOwner
    {
        VocabListViewModel CurrentList { get; }

        void ShowOptions(VocabListViewModel vocabList);
    }
}
