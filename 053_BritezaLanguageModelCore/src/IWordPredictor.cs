/*
 * Disposable next-word predictor that hands its predictions to a callback instead of returning
 * them, and keeps a dynamic model that can be updated and reset.
 */
using System;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface IWordPredictor : IDisposable
	{
		int MaxPredictionsRetrievableWithNoContext { get; }

		void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction);
		void UpdateDynamicModel(string sequenceText);
		void ResetDynamicModel();
	}
}
