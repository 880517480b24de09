/*
 * Implements IWordPredictor with no model behind it: every prediction request answers with an
 * empty list, and updates, resets and disposal do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core
{
    public class StubWordPredictor : IWordPredictor
    {
        public int MaxPredictionsRetrievableWithNoContext => 0;

        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            // The callback runs synchronously with a new empty list, and a null callback is
            // skipped.
            predictionsAction?.Invoke(Enumerable.Empty<string>().ToList());
        }

        public void UpdateDynamicModel(string sequenceText)
        {
        }

        public void ResetDynamicModel()
        {
        }

        public void Dispose()
        {
        }
    }
}
