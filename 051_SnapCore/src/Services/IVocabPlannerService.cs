using System.Collections.Generic;

namespace Snap.Core.Services
{
    public interface IVocabPlannerService : IButtonModeStateDelegateOwner, System.IDisposable
    {
        /// <summary>
        /// Upper bound on vocab list name length that callers should enforce before saving.
        /// </summary>
        int MaxVocabListNameLength { get; }
        /// <summary>
        /// Validates a word for correctness according to VPIC's DMLite version (for word F-211).
        /// Returns a boolean value indicating whether or not the word is one that VPIC is able to meaningfully process, for instance whether or not a given word exists in the currently loaded Ontology.
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        bool IsWordValid(string word);
        /// <summary>
        /// Each Mask call has a matching Show call with the same scope: current page, current and
        /// linked pages, or the whole page set.
        /// </summary>
        void MaskCurrentAndLinkedPages();
        void MaskCurrentPage();
        void MaskPageSet();
        void ShowCurrentAndLinkedPages();
        void ShowCurrentPage();
        void ShowPageSet();
        void SearchAndShow(string searchText);
        /// <summary>
        /// count caps how many predictions are returned; existingWords are words already present.
        /// </summary>
        IEnumerable<string> GetPredictions(string searchWordText, IReadOnlyList<string> existingWords, int count);
    }
}
