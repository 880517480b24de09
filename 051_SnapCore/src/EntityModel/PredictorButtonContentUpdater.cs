using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.WeakSubscription;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel
{
    public class PredictorButtonContentUpdater : ButtonContentUpdater
    {
        #region Fields

        private readonly Dictionary<ILanguageModel, Dictionary<PredictorButtonType, List<Button>>> _sortedPredictors;
        private readonly Dictionary<ILanguageModel, int> _sortedResultsPageIndices;
        private readonly Dictionary<ILanguageModel, List<ResultsPage>> _sortedResultsPages;
        private IDisposable _textChangedSubscription;

        #endregion Fields
        #region Constructors

        public PredictorButtonContentUpdater(Page ownerPage) : base(ownerPage)
        {
            _sortedPredictors = new Dictionary<ILanguageModel, Dictionary<PredictorButtonType, List<Button>>>();
            _sortedResultsPages = new Dictionary<ILanguageModel, List<ResultsPage>>();
            _sortedResultsPageIndices = new Dictionary<ILanguageModel, int>();
        }

        #endregion Constructors
        #region Methods

        public override void StartUpdating()
        {
            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            //Initialize the buttons to default content state. Predictor buttons need to have control
            //over their content to update it.
            foreach (var button in ManagedButtons)
            {
                var handler = button.ContentTypeHandler as Button.PredictorButtonHandler;
                if (handler != null)
                {
                    // Gives the handler a way back to this updater so that next/previous presses
                    // can call ShowMorePredictions.
                    handler.PredictorButtonContentUpdater = this;
                    // Normal buttons are blanked rather than reset to defaults, because their
                    // label and image come from prediction results.
                    if(handler.PersistedPredictorButtonType == PredictorButtonType.Normal)
                    {
                        button.CurrentLabel = "";
                        button.CurrentImage = null;
                    }
                    else
                    {
                        handler.SetToDefaultContent();
                    }      
                }
            }

            //Hook up to the Message Window's text changed event so we can get the new text and update the predictors
            _textChangedSubscription?.Dispose();
            _textChangedSubscription = OwnerPage.PageSet.MessageWindow.SafeWeakSubscribe<WordPredictionInfo>(
                "WordPredictionInfo", OnMessageWindowWordPredictionTextChanged);

            //Need to explicitly call the event handler the first time through by providing an empty text changed args.
            OnMessageWindowWordPredictionTextChanged(OwnerPage.PageSet.MessageWindow, new PropertyChangedEventArgs("WordPredictionInfo"));
        }

        private void OnMessageWindowWordPredictionTextChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Order matters. Old pages and indices are dropped first. The buttons are then
            // regrouped so that every button type has a list before GetPredictionsFromPredictor
            // indexes into those lists.
            ResetResults();
            SortPredictors();
            GetPredictionsFromPredictor();
        }

        public override void StopUpdating()
        {
            // Unsubscribing first stops new text changes from rebuilding results while the buttons
            // are being reset.
            _textChangedSubscription?.Dispose();
            _textChangedSubscription = null;
            foreach (var button in ManagedButtons)
            {
                var handler = button.ContentTypeHandler as Button.PredictorButtonHandler;
                if (handler != null)
                {
                    handler.SetToDefaultContent();
                    //Enable all buttons
                    handler.SetEnabled(true);
                }
            }
            _sortedPredictors.Clear();
            ResetResults();
        }

        public void ShowMorePredictions(Button predictorButton)
        {
            var languageModel = predictorButton.LanguageModel;
            if (languageModel == null)
            {
                return;
            }

            if (!_sortedResultsPages.TryGetValue(languageModel, out var resultsPages))
            {
                return;
            }

            if (!_sortedResultsPageIndices.TryGetValue(languageModel, out var resultIndex))
            {
                return;
            }

            if (!(predictorButton.ContentTypeHandler is Button.PredictorButtonHandler handler))
            {
                return;
            }

            //Switch on LivePredictorButtonType due to ability to repurpose the button type
            if (handler.LivePredictorButtonType == PredictorButtonType.NextPredictions)
            {
                // Paging wraps around in both directions: next from the last page returns to the
                // first, and previous from the first goes to the last. A results list always has
                // at least one page once an index exists for the model, so the modulo never
                // divides by zero.
                resultIndex = (resultIndex + 1) % resultsPages.Count;
                UpdateButtonsForResultPage(languageModel, resultIndex);
                return;
            }

            if(handler.LivePredictorButtonType == PredictorButtonType.PrevPredictions)
            {
                resultIndex = resultIndex == 0 ? resultsPages.Count - 1 : resultIndex - 1;
                UpdateButtonsForResultPage(languageModel, resultIndex);
            }

        }

        protected override bool IsManagedButton(Button button)
        {
            return button.ContentType == ButtonContentType.Predictor && button.ContentTypeHandler != null;
        }

        #region Private Methods
        

        private void GetPredictionsFromPredictor()
        {
            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            foreach (var kvp in _sortedPredictors)
            {
                var languageModel = kvp.Key;
                var byType = kvp.Value;

                // A model with no normal buttons still goes through the results handler with null.
                // This leaves it with no results pages, which disables its next and previous
                // buttons.
                if (byType[PredictorButtonType.Normal].Count == 0)
                {
                    GetPredictionsResultsHandler(languageModel, null);
                    continue;
                }

                //Get the word prediction info from the message window
                var wordPredictionInfo = OwnerPage.PageSet.MessageWindow.WordPredictionInfo;

                var numPredictionsToGenerate = ComputeNumPredictions(byType,
                    wordPredictionInfo.Context, languageModel.WordPredictor);

                // A zero or negative count skips the predictor entirely and is handled like having
                // no normal buttons.
                if (numPredictionsToGenerate <= 0)
                {
                    GetPredictionsResultsHandler(languageModel, null);
                    continue;
                }

                //Go get the predictions
                languageModel.WordPredictor.GetPredictions(wordPredictionInfo.History, wordPredictionInfo.Context,
                    wordPredictionInfo.Separator, numPredictionsToGenerate, predictions =>
                    {
                        // The callback may arrive after updating has stopped;
                        // GetPredictionsResultsHandler re-checks cancellation before touching any
                        // buttons.
                        GetPredictionsResultsHandler(languageModel, predictions);
                    });
            }

        }

        private void SetPredictionResults(ILanguageModel languageModel, IReadOnlyList<string> predictionResults)
        {
            if (predictionResults == null)
            {
                return;
            }

            Func<ILanguageModel, IEnumerable<MutableTuple<Button, string, IBritezaImage>>, IEnumerable<Tuple<MutableTuple<Button, string, IBritezaImage>, IBritezaImage>>> symbolFunc = null;
            if (OwnerPage.PageSet.User.Settings.SymbolatePredictorButtons)
            {
                symbolFunc = (langModel, data) =>
                {
                    // Each tuple is passed as its own key, so every returned symbol can be written
                    // back into the tuple it belongs to.
                    var kvps = data.Select(tuple => new KeyValuePair<MutableTuple<Button, string, IBritezaImage>, string>(tuple, tuple.Item2)); //Then slam the word prediction results into the new object.
                    return OwnerPage.PageSet.MessageWindow.GetSymbolsForPotentialNextWords(kvps, langModel).Select(kvp => new Tuple<MutableTuple<Button, string, IBritezaImage>, IBritezaImage>(kvp.Key, kvp.Value));
                };
            }

            // Results arrive non-null only for models that have at least one normal button, so
            // buttonCount below is never zero.
            var normalPredictors = _sortedPredictors[languageModel][PredictorButtonType.Normal];
            var buttonCount = normalPredictors.Count;

            //Add any to account for buttons not filled in the page
            var numberMissingElements = buttonCount - predictionResults.Count;
            var missing = Enumerable.Repeat("",
                    numberMissingElements > 0 ? numberMissingElements : 0);

            var allPredictions = predictionResults.Concat(missing).ToList();

            //Separate out the results - which and how many buttons are going to get updated
            //This allows us to know how many results pages there will be, and also computes which buttons need to be updated on a page
            //Start with main pages which have full buttons
            var fullResults = allPredictions.Count / buttonCount;
            var remaining = allPredictions.Count % buttonCount;

            if(_sortedResultsPages.TryGetValue(languageModel, out var existingResultsPages))
            {
                //Clear out existing pages
                existingResultsPages.Clear();
            }
            else
            {
                _sortedResultsPages[languageModel] = existingResultsPages = new List<ResultsPage>();
            }

            //Add full results and assign the predictions to the correct buttons
            for (var i = 0; i < fullResults; ++i)
            {
                var range = new BritezaRange<int>(i * buttonCount, buttonCount);
                var results = allPredictions.Range(range);
                var buttonsWithResults = normalPredictors.Zip(results, (button, prediction) => new Tuple<Button, string>(button, prediction)).ToList();
                var page = new ResultsPage(languageModel, buttonsWithResults, range, symbolFunc);
                existingResultsPages.Add(page);
            }

            //Handle remaining predictions which will have open slots, these will need the buttons padded out, but still have the starting index
            if (remaining > 0)
            {
                var pad = Enumerable.Repeat("", buttonCount - remaining);
                var remainingRange = new BritezaRange<int>(allPredictions.Count - remaining, remaining);
                var padded = allPredictions.Range(remainingRange).Concat(pad);
                var buttonsWithResults = normalPredictors.Zip(padded, (button, prediction) => new Tuple<Button, string>(button, prediction)).ToList();
                var page = new ResultsPage(languageModel, buttonsWithResults, remainingRange, symbolFunc);
                existingResultsPages.Add(page);
            }
        }

        private void ResetResults()
        {
            _sortedResultsPages.Clear();
            _sortedResultsPageIndices.Clear();
        }

        private int ComputeNumPredictions(Dictionary<PredictorButtonType, List<Button>> predictors, string context, IWordPredictor wordPredictor)
        {
            var numNormalPredictions = predictors[PredictorButtonType.Normal].Count;

            if (numNormalPredictions == 0)
            {
                return 0;
            }

            var numNextPredictions = predictors[PredictorButtonType.NextPredictions].Count;
            var numPrevPredictions = predictors[PredictorButtonType.PrevPredictions].Count;

            // Without paging buttons, only one page's worth of predictions is ever shown, so only
            // that many are requested.
            if (numNextPredictions == 0 && numPrevPredictions == 0)
            {
                //All buttons are somehow "normal" buttons, so don't do anything fancy
                return numNormalPredictions;
            }

            //The below logic is like so:
            //Give a percentage boost to the number of predictions requested, based on: 
            //1. If this is the top of a word or in the middle (i.e. the context is empty or the last thing
            //typed is a separator (such as a space)) - out of our two top strategies for additional prediction results,
            //the ranking list will be way more productive, so at worst give a ~ 15% boost, at best a 40% boost
            //This makes the assumption that this will be combined with text prediction (which also generates
            //more predictions by default for these cases) - if this isn't the case, this math will need to be revisited.
            //2. If the context is very short - it's likely there's more to the word than you've typed, so fuzzy
            //search results will be the better results than the ranking list, so give a smaller boost. This assumption
            //is derived from limited user testing though, so needs further revision as we learn more about how people
            //use predictors
            if (string.IsNullOrEmpty(context))
            {
                //0 context - this is the top of the word, just return the number default for no context
                return wordPredictor.MaxPredictionsRetrievableWithNoContext;
            }

            var contextLength = context.Length;
            if (contextLength >= 10)
            {
                //As the context is longer than 10 characters, don't artificially inflate the prediction count
                return numNormalPredictions;
            }

            // Each typed character removes 10% from the no-context maximum. With a maximum of 20,
            // a 3-character context requests (int)(20 * 0.7) = 14 and a 9-character context
            // requests 2. The result never drops below the number of normal buttons.
            var contextPercent = (contextLength * 10) / 100.0f;
            var percent = 1.0f - contextPercent;

            return Math.Max(numNormalPredictions, (int)(wordPredictor.MaxPredictionsRetrievableWithNoContext * percent));
        }

        private void UpdateButtonsForResultPage(ILanguageModel languageModel, int resultsPageIdx)
        {
            void updateWithState(List<Button> predictors, bool stateCheck, BritezaRange<int> updateRange)
            {
                foreach (var predictor in predictors)
                {
                    if (!(predictor.ContentTypeHandler is Button.PredictorButtonHandler handler))
                    {
                        continue;
                    }
                    handler.SetToDefaultContentForType(handler.LivePredictorButtonType);
                    handler.SetEnabled(stateCheck);
                }

            }

            var sortedDictionary = _sortedPredictors[languageModel];
            var nextPredictors = sortedDictionary[PredictorButtonType.NextPredictions];
            var prevPredictors = sortedDictionary[PredictorButtonType.PrevPredictions];

            //If button changes direction, the buttons content and state need to be updated and reassigned to the other direction
            void changeDirection(PredictorButtonType fromDirection, PredictorButtonType toDirection, BritezaRange<int> updateRange)
            {
                var fromDirectionList = fromDirection == PredictorButtonType.NextPredictions ? nextPredictors : prevPredictors;
                var toDirectionList = toDirection == PredictorButtonType.NextPredictions ? nextPredictors : prevPredictors;
                if(fromDirectionList == toDirectionList) { return; }

                // Callers only change direction when the target list is empty, so reaching this
                // throw means the lists were grouped inconsistently.
                if(toDirectionList.Count > 0)
                {
                    throw new Exception("Invalid state: When changing predictor direction it is expected that the toList is empty");
                }

                foreach(var predictor in fromDirectionList)
                {
                    if (!(predictor.ContentTypeHandler is Button.PredictorButtonHandler handler))
                    {
                        continue;
                    }
                    toDirectionList.Add(predictor);
                    handler.LivePredictorButtonType = toDirection;
                    handler.SetToDefaultContentForType(toDirection);
                    handler.SetEnabled(true);
                }

                fromDirectionList.Clear();
            }

            if(_sortedResultsPages.TryGetValue(languageModel, out var resultsPages))
            {
                _sortedResultsPageIndices[languageModel] = resultsPageIdx;
                resultsPages[resultsPageIdx].UpdateButtons();
            }
            else
            {
                // No entry means this model got no results; an empty list makes the paging buttons
                // below disabled.
                resultsPages = new List<ResultsPage>();
            }

            //Only one results page? That means only one batch of results or fewer results than one batch, so
            //no need for next and prev otherwise need to disable both
            var resultsHasPages = resultsPages.Count > 1;

            if (nextPredictors.Count == 0 && prevPredictors.Count == 0)
            {
                return;
            }

            //Just remove all predictor handling
            if (!resultsHasPages)
            {
                foreach (var predictor in nextPredictors.Concat(prevPredictors))
                {
                    if (!(predictor.ContentTypeHandler is Button.PredictorButtonHandler handler))
                    {
                        continue;
                    }
                    handler.SetToDefaultContent();
                    handler.SetEnabled(false);
                }
                return;
            }

            //That results page has pages (previous or next results assuming we're not current) and how many buttons are in play?
            //Predictor case is there is more results - need to change the direction of the button to "see more" as needed
            var hasNextResults = resultsPageIdx < resultsPages.Count - 1;
            var hasPrevResults = resultsPageIdx > 0;
            var nextResultsRange = new BritezaRange<int>(0,0);
            var prevResultsRange = new BritezaRange<int>(0, 0);
            if (hasNextResults)
            {
                nextResultsRange = resultsPages[resultsPageIdx + 1].ResultsRange;
            }

            if (hasPrevResults)
            {
                prevResultsRange = resultsPages[resultsPageIdx - 1].ResultsRange;
            }

            // When both directions exist, each set is enabled only when a page exists on its side.
            if (nextPredictors.Count > 0 && prevPredictors.Count > 0)
            {
                updateWithState(nextPredictors, hasNextResults, nextResultsRange);
                updateWithState(prevPredictors, hasPrevResults, prevResultsRange);
                return;
            }

            if (nextPredictors.Count > 0)
            {
                if (hasNextResults)
                {
                    updateWithState(nextPredictors, true, nextResultsRange);
                    return;
                }
                
                // With only a next button, reaching the last page turns that button into a
                // previous button. It moves it into the empty previous list and sets its live
                // type, so ShowMorePredictions then pages backwards. With 3 pages: 0 -> 1 -> 2,
                // then the button flips and goes 2 -> 1 -> 0. The flip only lasts until the next
                // text change, because SortPredictors regroups by the persisted type.
                changeDirection(PredictorButtonType.NextPredictions, PredictorButtonType.PrevPredictions, prevResultsRange);
                return;
            }

            if (prevPredictors.Count > 0)
            {
                if (hasPrevResults)
                {
                    updateWithState(prevPredictors, true, prevResultsRange);
                    return;
                }
                // Mirror of the case above. A lone previous button on the first page flips to
                // next. A single paging button therefore bounces between directions as the user
                // reaches either end.
                changeDirection(PredictorButtonType.PrevPredictions, PredictorButtonType.NextPredictions, nextResultsRange);
                return;
            }
        }

        private void SortPredictors()
        {
            _sortedPredictors.Clear();

            foreach (var button in ManagedButtons)
            {
                if (!(button.ContentTypeHandler is Button.PredictorButtonHandler handler))
                {
                    continue;
                }
                var model = button.LanguageModel;
                var buttonType = handler.PersistedPredictorButtonType;
                if (!_sortedPredictors.ContainsKey(model))
                {
                    _sortedPredictors[model] = new Dictionary<PredictorButtonType, List<Button>>();
                }
                if (!_sortedPredictors[model].ContainsKey(buttonType))
                {
                    _sortedPredictors[model][buttonType] = new List<Button>();
                }
                _sortedPredictors[model][buttonType].Add(button);
            }

            //Get all the buttons types, then check to see if the parsed by model dictionary has a list of
            //those buttons by type, if not, add in an empty list. This is necessary for later steps.
            var predictorButtonTypes = Enum.GetValues(typeof(PredictorButtonType)).Cast<PredictorButtonType>().ToList();
            foreach (var kvp in _sortedPredictors)
            {
                var model = kvp.Key;
                var byType = kvp.Value;
                foreach (var type in predictorButtonTypes)
                {
                    if (!byType.ContainsKey(type))
                    {
                        byType[type] = new List<Button>();
                    }
                }
            }

            //For languages which write right to left the order of the "normal" predictors should be reversed
            foreach (var kvp in _sortedPredictors)
            {
                var model = kvp.Key;
                if (model.CultureInfo.TextInfo.IsRightToLeft)
                {
                    // Reversing the list makes the first prediction land on the last normal button
                    // in page order.
                    _sortedPredictors[model][PredictorButtonType.Normal].Reverse();
                }
            }
        }

        private void GetPredictionsResultsHandler(ILanguageModel languageModel, IReadOnlyList<string> predictions)
        {
            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            SetPredictionResults(languageModel, predictions);
            UpdateButtonsForResultPage(languageModel, 0);
        }
        #endregion Private Methods
        #endregion Methods

        /// <summary>
        /// One page of predictions mapped onto the model's normal buttons. All pages for a model
        /// share the same buttons, so showing a page overwrites whatever an earlier page put there.
        /// </summary>
        private class ResultsPage
        {
            #region Properties

            public BritezaRange<int> ResultsRange { get; }

            #endregion Properties
            #region Fields

            private readonly IReadOnlyList<MutableTuple<Button, string, IBritezaImage>> _contents;
            private readonly ILanguageModel _languageModel;

            private Func<ILanguageModel,IEnumerable<MutableTuple<Button, string, IBritezaImage>>,IEnumerable<Tuple<MutableTuple<Button, string, IBritezaImage>, IBritezaImage>>> _imageCreationFunc;

            #endregion Fields
            #region Constructors

            public ResultsPage(ILanguageModel languageModel, IReadOnlyList<Tuple<Button,string>> buttonsWithPredictions, BritezaRange<int> resultsRange, Func<ILanguageModel, IEnumerable<MutableTuple<Button, string, IBritezaImage>>, IEnumerable<Tuple<MutableTuple<Button, string, IBritezaImage>, IBritezaImage>>> imageCreationFunc)
            {
                _languageModel = languageModel;
                _contents = buttonsWithPredictions.Select(buttonWithPrediction => new MutableTuple<Button, string, IBritezaImage>
                {
                    Item1 = buttonWithPrediction.Item1,
                    Item2 = buttonWithPrediction.Item2,
                    Item3 = null,
                }).ToList();
                ResultsRange = resultsRange;
                _imageCreationFunc = imageCreationFunc;
            }

            #endregion Constructors
            #region Methods

            /// <summary>
            /// Symbols are fetched only the first time a page is shown and then kept in the tuples,
            /// so paging back does not fetch them again.
            /// </summary>
            public void UpdateButtons()
            {
                if (_imageCreationFunc != null)
                {
                    foreach(var tuple in _imageCreationFunc.Invoke(_languageModel, _contents))
                    {
                        tuple.Item1.Item3 = tuple.Item2;
                    }
                    //This does a one time update of these predictor images when we first set this page as the results page
                    //On subsequent page updates, the images will be used as they are already constructed, and null will
                    //not replace the images as they are null
                    _imageCreationFunc = null;
                }
                foreach (var content in _contents)
                {
                    var button = content.Item1;
                    button.CurrentLabel = content.Item2;
                    button.CurrentImage = content.Item3;
                }
            }

            #endregion Methods

        }
    }
}
