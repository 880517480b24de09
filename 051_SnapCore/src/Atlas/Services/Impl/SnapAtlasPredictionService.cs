using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Atlas.Interfaces;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Gives the player engine the predictions of the word predictor of the page's language: the
    /// engine's text is split, as the message window splits its own, into the text before the word
    /// being typed and that word so far (empty after a space).
    /// </summary>
    public sealed class SnapAtlasPredictionService : IBritezaAtlasPredictionService
    {
        readonly ILanguageModel _languageModel;

        public SnapAtlasPredictionService(ILanguageModel languageModel)
        {
            _languageModel = languageModel;
        }

        /// <summary>
        /// As many predictions as the predictor gives without context.
        /// </summary>
        public Task<List<string>> GetPredictionListAsync(string context)
        {
            int wordStart = context.Length;
            while (wordStart > 0 && !char.IsWhiteSpace(context[wordStart - 1]))
            {
                wordStart--;
            }

            var predictions = new TaskCompletionSource<List<string>>();
            IWordPredictor predictor = _languageModel.WordPredictor;
            predictor.GetPredictions(context.Substring(0, wordStart), context.Substring(wordStart), _languageModel.UnboundTokenSeparator,
                predictor.MaxPredictionsRetrievableWithNoContext, words => predictions.TrySetResult(words.ToList()));
            return predictions.Task;
        }
    }
}
