using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Briteza.Prediction.SwiftKey;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Abstract class for SwiftKey model loading and prediction
    /// </summary>
    public abstract class BaseSwiftKeyPredictor
    {
        /// <summary>
        /// The license
        /// </summary>
        protected const string License = "YOUR_SWIFTKEY_LICENSE";

        /// <summary>
        /// The number of possible punctuations
        /// </summary>
        protected const int PossiblePunctuation = 2;

        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<BaseSwiftKeyPredictor>>();

        /// <summary>
        /// Makes a second Dispose a no-op.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The sdk
        /// </summary>
        protected ISwiftKeySdk Sdk;

        /// <summary>
        /// The session
        /// </summary>
        protected ISession Session;

        /// <summary>
        /// The tag selector
        /// </summary>
        protected ITagSelector TagSelector;

        /// <summary>
        /// Gets predictions based on history, content and separator
        /// </summary>
        /// <param name="history">the history</param>
        /// <param name="context">the context</param>
        /// <param name="separator">the separator</param>
        /// <param name="numPredictions">the number of predictions</param>
        /// <returns>the list of predictions</returns>
        public abstract Task<IReadOnlyList<IPrediction>> GetPredictions(
            string history, string context, string separator, int numPredictions);

        /// <summary>
        /// Updates the dynamic model with the content of the parameter <see cref="sequenceText" />
        /// </summary>
        /// <param name="sequenceText">the sequence to train</param>
        public abstract void UpdateDynamicModel(string sequenceText);

        /// <summary>
        /// Asynchronously create a new <see cref="BaseSwiftKeyPredictor" /> with three parameters
        /// </summary>
        /// <param name="sdk">The sdk.</param>
        /// <param name="staticModelPath">The static model path.</param>
        /// <param name="dynamicModelPath">The dynamic model path.</param>
        /// <returns>A task that completes when the predictor is ready</returns>
        public async Task CreateAsync(
            ISwiftKeySdk sdk, string staticModelPath, string dynamicModelPath)
        {
            // Set first, because LoadModels and the calls below use it.
            Sdk = sdk;

            // A session must exist before models can be loaded into it.
            Session = await Sdk.CreateSession(License);

            // Virtual, so the Chinese and Japanese predictors can enable stochastic tokenization
            // after the base models are loaded.
            await LoadModels(staticModelPath, dynamicModelPath);

            // A failed write is only logged; creation still completes.
            if (!await Session.Trainer.Write())
            {
                _logger.LogError(
                    "Failed to write to trainer for session with static model path of " + staticModelPath + ".");
            }

            // UpdateDynamicModel passes this selector when adding training sequences.
            TagSelector = await Sdk.CreateAllModelsTagSelector();
        }

        /// <summary>
        /// Load the specified static model and the dynamic model
        /// </summary>
        /// <param name="staticModelPath">the static model path</param>
        /// <param name="dynamicModelPath">the dynamic model path</param>
        protected virtual async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            // The static model is loaded before the dynamic one. Each description is disposed once
            // the session has loaded it.
            using (var model = await Sdk.CreateModelSetDescription(staticModelPath))
            {
                await Session.Load(model);
            }

            using (var dynamicModel =
                await Sdk.CreateDynamicModelSetDescription(dynamicModelPath))
            {
                await Session.Load(dynamicModel);
            }
        }

        /// <summary>
        /// Destroyer of the class <see cref="BaseSwiftKeyPredictor" />.
        /// </summary>
        ~BaseSwiftKeyPredictor()
        {
            // Passes false, so SDK objects are not touched from the finalizer thread; only the
            // disposed flag is set.
            Dispose(false);
        }

        /// <summary>
        /// Releases the resources held by the predictor
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the resources in the derived type <see cref="BaseSwiftKeyPredictor" />.
        /// </summary>
        /// <param name="disposing">Is this dispose operation executed in the destroyer method.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Releases the selector and session before the SDK that created them, then clears each
            // one so it cannot be used again.
            if (!_disposed && disposing)
            {
                // as best practice dispose the managed resources if available
                TagSelector?.Dispose();
                TagSelector = null;
                Session?.Dispose();
                Session = null;
                Sdk?.Dispose();
                Sdk = null;
            }

            // always dispose the unmanaged resources should be disposed
            _disposed = true;
        }
    }

    /// <summary>
    /// SwiftKey word predictor specialized for most of languages
    /// </summary>
    public class GenericSwifKeyPredictor : BaseSwiftKeyPredictor
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<GenericSwifKeyPredictor>>();

        /// <summary>
        /// Gets predictions based on history, content and separator
        /// </summary>
        /// <param name="history">the previous content</param>
        /// <param name="context">the current content</param>
        /// <param name="separator">the separator between history and context</param>
        /// <param name="numPredictions">the number of predictions</param>
        /// <returns>the list of prediction results</returns>
        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(
            string history,
            string context,
            string separator,
            int numPredictions)
        {
            // Null parts join as empty. For example, "hello" + " " + "wor" gives "hello wor".
            var allText = history + separator + context;
            var newMsg = allText;
            if (string.IsNullOrEmpty(allText))
            {
                newMsg = string.Empty;
            }
            else if (char.IsPunctuation(allText[allText.Length - 1]))
            {
                // Only one trailing punctuation mark is cut: "Hi!" becomes "Hi", and "Hi?!"
                // becomes "Hi?".
                newMsg = allText.Substring(0, allText.Length - 1);
            }

            // Asks for two extra results to make up for the punctuation dropped below. For 5
            // requested the filter allows 7. The list is not trimmed afterwards, so up to 7 can
            // come back.
            using (var filter = await Sdk.CreateResultsFilter(
                numPredictions + PossiblePunctuation,
                CapitalizationHint.Automatic,
                VerbatimMode.Typed,
                PredictionMode.Append,
                CorrectionMode.Adaptive,
                PredictionSearchType.Surface))
            {
                // Splits the text into the preceding context and the word being typed, which
                // Append mode completes.
                using (var contextCurrentWord = await Session.Tokenizer.SplitContextCurrentWord(newMsg))
                {
                    //Append mode, when the last character is a punctuation, no result is returned.
                    //Bug of SDK, predictionMode setting has been ignored in session bean AppendAlways in GetPredictions,
                    //so no punctuation has been filtered in the function. Probably it will be fixed in next versions. 
                    var result = (await Session.Predictor.GetPredictions(contextCurrentWord, filter)).Where(
                            p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0]))
                        .ToList();

                    return result;
                }
            }
        }

        /// <summary>
        /// Updates the dynamic model with the content of the parameter <see cref="sequenceText" />
        /// </summary>
        /// <param name="sequenceText">the sequence to train</param>
        public override void UpdateDynamicModel(string sequenceText)
        {
            // Null or empty text is never trained.
            if (string.IsNullOrEmpty(sequenceText))
            {
                return;
            }

            // Training runs in the background and is not awaited, so its errors never reach the
            // caller.
            Task.Run(async () =>
            {
                // A reset may have disposed the session in the meantime, leaving these null.
                if (Session?.Tokenizer == null || Session.Trainer == null)
                {
                    return;
                }

                using (var sequence = await Session.Tokenizer.Split(sequenceText))
                {
                    await Session.Trainer.AddSequence(sequence, TagSelector);
                    // Writes after every sequence, so the learned model is saved each time; a
                    // failure is only logged.
                    if (!await Session.Trainer.Write())
                    {
                        _logger.LogError("Failed to write " + sequenceText + " to trainer.");
                    }
                }
            });
        }
    }

    /// <summary>
    /// SwiftKey word predictor specialized for Chinese
    /// </summary>
    public class ChineseSwiftKeyPredictor : GenericSwifKeyPredictor
    {
        /// <summary>
        /// Load the specified static model and the dynamic model
        /// </summary>
        /// <param name="staticModelPath">the static model path</param>
        /// <param name="dynamicModelPath">the dynamic model path</param>
        protected override async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            await base.LoadModels(staticModelPath, dynamicModelPath);
            // Turned on after both models are loaded into the session.
            await Session.EnableStochasticTokenization(true);
        }

        /// <summary>
        /// Gets predictions based on history, content and separator
        /// </summary>
        /// <param name="history">the previous content</param>
        /// <param name="context">the current content</param>
        /// <param name="separator">the separator between history and context</param>
        /// <param name="numPredictions">the number of predictions</param>
        /// <returns>the list of prediction results</returns>
        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(
            string history,
            string context,
            string separator,
            int numPredictions)
        {
            const CapitalizationHint emptyCapitalizationHint = CapitalizationHint.Automatic;

            // Concatenation search, unlike the Surface search used for other languages. Two extra
            // results are requested for the same reason as the generic predictor.
            using (var filter = await Sdk.CreateResultsFilter(
                numPredictions + PossiblePunctuation,
                CapitalizationHint.Automatic,
                VerbatimMode.Typed,
                PredictionMode.Append,
                CorrectionMode.Adaptive,
                PredictionSearchType.Concatenation))
            {
                // Only the history is tokenized; the context goes to the predictor as raw input,
                // and no trailing punctuation is trimmed.
                using (var sequence = await Session.Tokenizer.Split(history))
                {
                    //Append mode, when the last character is a punctuation, no result is returned.
                    //Bug of SDK, predictionMode setting has been ignored in session bean AppendAlways in GetPredictions,
                    //so no punctuation has been filtered in the function. Probably it will be fixed in next versions. 
                    var result =
                        (await Session.Predictor.GetPredictions(sequence, context, filter, emptyCapitalizationHint))
                        .Where(p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0]))
                        .ToList();

                    return result;
                }
            }
        }
    }

    /// <summary>
    /// WordPredictor implementation specialized for Japanese
    /// </summary>
    public class JapaneseSwiftKeyPredictor : GenericSwifKeyPredictor
    {
        /// <summary>
        /// Load the specified static model and the dynamic model
        /// </summary>
        /// <param name="staticModelPath">the static model path</param>
        /// <param name="dynamicModelPath">the dynamic model path</param>
        protected override async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            await base.LoadModels(staticModelPath, dynamicModelPath);
            await Session.EnableStochasticTokenization(true);
        }

        /// <summary>
        /// Gets predictions based on history, content and separator
        /// </summary>
        /// <param name="history">the previous content</param>
        /// <param name="context">the current content</param>
        /// <param name="separator">the separator between history and context</param>
        /// <param name="numPredictions">the number of predictions</param>
        /// <returns>the list of prediction results</returns>
        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(
            string history,
            string context,
            string separator,
            int numPredictions)
        {
            const CapitalizationHint emptyCapitalizationHint = CapitalizationHint.Automatic;

            // Uses CorrectionConcatenation search; otherwise it matches the Chinese predictor.
            using (var filter = await Sdk.CreateResultsFilter(
                numPredictions + PossiblePunctuation,
                CapitalizationHint.Automatic,
                VerbatimMode.Typed,
                PredictionMode.Append,
                CorrectionMode.Adaptive,
                PredictionSearchType.CorrectionConcatenation))
            {
                // Only the history is tokenized; the context goes to the predictor as raw input.
                using (var sequence = await Session.Tokenizer.Split(history))
                {
                    //Append mode, when the last character is a punctuation, no result is returned.
                    //Bug of SDK, predictionMode setting has been ignored in session bean AppendAlways in GetPredictions,
                    //so no punctuation has been filtered in the function. Probably it will be fixed in next versions. 
                    var result =
                        (await Session.Predictor.GetPredictions(sequence, context, filter, emptyCapitalizationHint))
                        .Where(p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0]))
                        .ToList();

                    return result;
                }
            }
        }
    }
}
