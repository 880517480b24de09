/*
 * Receives replacement prediction strings and is told which prediction the user picked.
 */
using System.Collections.Generic;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public interface IVocabPlannerPredictionManager
    {
        void UpdatePredictions(IReadOnlyList<string> predictions);

        void OnPredictionSelected(string prediction);
    }
}
