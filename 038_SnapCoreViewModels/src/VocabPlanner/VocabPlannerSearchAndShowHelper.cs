/*
 * Splits the comma-separated text of a search box into words, marks each one valid or not through
 * the vocab planner service, and passes predictions for the word being typed to the prediction
 * manager. Setting RawWords starts all of this: the text is parsed and validated, validity is
 * reused for words seen in the previous pass, and the result is published as ValidatedWords.
 * Choosing a prediction rewrites RawWords around a comma, which runs validation again, and then
 * raises PredictionSelected. The service reaches this helper from the page set through a one-way
 * binding that the constructor opens and Dispose closes.
 */
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerSearchAndShowHelper : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and built once in the static constructor; it maps the page set's
        /// VocabPlannerService onto this helper's property of the same name.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerSearchAndShowHelper, IPageSet> PageSetBindingDescription;

        /// <summary>
        /// Read once in the constructor from the page set's culture. It decides which end of the
        /// text holds the word being typed: the first word for right-to-left text, the last word
        /// otherwise.
        /// </summary>
        private readonly bool _isRightToLeft;
        private readonly IVocabPlannerPredictionManager _vocabPlannerPredictionManager;
        private readonly IPageSet _pageSet;

        private SimpleOneWayBindingContext<VocabPlannerSearchAndShowHelper, IPageSet>? _pageSetBindingContext;
        /// <summary>
        /// Holds the words from the latest validation pass only, because it is replaced as a whole
        /// after each pass; IsWordValid is asked only about words that are not found here.
        /// </summary>
        private HashSet<VocabularyFilterWord> _previouslyValidated = new HashSet<VocabularyFilterWord>();
        /// <summary>
        /// Stays null until RawWords first changes to a different value.
        /// </summary>
        private IList<VocabularyFilterWord> _validatedWords;
        private IVocabPlannerService _vocabPlannerService;

        /// <summary>
        /// Never null, because the setter turns null into an empty string.
        /// </summary>
        private string _rawWords = string.Empty;

        static VocabPlannerSearchAndShowHelper()
        {
            var pageSetBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerSearchAndShowHelper, IPageSet>();
            pageSetBindingDescription.Add(vm => vm.VocabPlannerService, m => m.VocabPlannerService);
            PageSetBindingDescription = pageSetBindingDescription;
        }

        public VocabPlannerSearchAndShowHelper(IPageSet pageSet, IVocabPlannerPredictionManager vocabPlannerPredictionManager)
        {
            _pageSet = pageSet;
            _isRightToLeft = _pageSet.LanguageModel.CultureInfo.TextInfo.IsRightToLeft;
            _vocabPlannerPredictionManager = vocabPlannerPredictionManager;
            // The context keeps this helper tied to the page set until Dispose releases it.
            _pageSetBindingContext = new SimpleOneWayBindingContext<VocabPlannerSearchAndShowHelper, IPageSet>(this, pageSet, PageSetBindingDescription);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the current text in the search box.
        /// </summary>
        public string RawWords
        {
            get => _rawWords;
            set
            {
                // An empty current text and a null value are not equal here, so setting null still
                // raises the change and validates the empty text again.
                if (string.Equals(_rawWords, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rawWords = value ?? string.Empty;
                RaisePropertyChanged(nameof(RawWords));
                // Runs after _rawWords is stored, because ValidateWithPredictions compares its
                // input against RawWords before it publishes predictions.
                ValidatedWords = ValidateWithPredictions(_rawWords);
            }
        }

        public IList<VocabularyFilterWord> ValidatedWords
        {
            get => _validatedWords;
            private set
            {
                // List equality is reference equality, and each pass builds a new list, so every
                // validation raises this notification.
                if (Equals(_validatedWords, value))
                {
                    return;
                }

                _validatedWords = value;
                RaisePropertyChanged(nameof(ValidatedWords));
            }
        }

        /// <summary>
        /// Gets the vocab planner service from the page set.
        /// </summary>
        public IVocabPlannerService VocabPlannerService
        {
            get => _vocabPlannerService;
            private set
            {
                if (Equals(_vocabPlannerService, value))
                {
                    return;
                }

                _vocabPlannerService = value;
                RaisePropertyChanged(nameof(VocabPlannerService));
            }
        }

        public void Dispose()
        {
            _pageSetBindingContext?.Dispose();
            _pageSetBindingContext = null;
            GC.SuppressFinalize(this);
        }

        public event EventHandler PredictionSelected;

        /// <summary>
        /// Immediately performs a search with the given text and clears the search box.
        /// </summary>
        public void SearchAndShow(string searchText)
        {
            // The search runs only when a service is bound, but the box is cleared either way.
            // Clearing it validates empty text, which empties the cache and the predictions.
            VocabPlannerService?.SearchAndShow(searchText);
            RawWords = string.Empty;
        }

        /// <summary>
        /// Replaces the partial word with the prediction and appends a comma. For left-to-right
        /// text, "cat, do" has its last comma at 3 and becomes "cat, dog, ". The trailing comma
        /// marks the new word as completed, so the validation that follows clears the predictions.
        /// For right-to-left text, the prediction goes in front of the text from the first comma
        /// onward.
        /// </summary>
        public void OnPredictionSelected(string prediction)
        {
            int commaIndex;

            if (_isRightToLeft)
            {
                commaIndex = RawWords.IndexOf(',');
            }
            else
            {
                commaIndex = RawWords.LastIndexOf(',');
            }

            if (commaIndex < 0)
            {
                RawWords = _isRightToLeft ? " ," + prediction : prediction + ", ";
            }
            else
            {
                RawWords = _isRightToLeft
                               ? " , " + prediction + "," + RawWords.Substring(commaIndex, RawWords.Length - commaIndex)
                               : RawWords.Substring(0, commaIndex) + ", " + prediction + ", ";
            }

            // Raised only after RawWords has been updated and validated again, so handlers see the
            // new text.
            PredictionSelected?.Invoke(this, EventArgs.Empty);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Splits on commas, trims each piece and drops blank pieces. Positions are the bounds of
        /// the untrimmed piece. A piece followed by a comma counts as completed; the final piece
        /// does not. For example, "cat, do" gives ("cat", 0, 3, completed) and ("do", 4, 7, not
        /// completed). Empty text gives an empty list.
        /// </summary>
        private static IList<VocabularyFilterWord> ParseWords(string text)
        {
            List<VocabularyFilterWord> result = new List<VocabularyFilterWord>();
            var start = 0;
            var nextComma = text.IndexOf(',', start);

            while (nextComma != -1)
            {
                var nt = text.Substring(start, nextComma - start).Trim();

                if (!string.IsNullOrWhiteSpace(nt))
                {
                    var nw = new VocabularyFilterWord(nt, start, nextComma, true);
                    result.Add(nw);
                }

                start = nextComma + 1;
                nextComma = text.IndexOf(',', start);
            }

            // Only text after the last comma is left here, so "cat," yields just one completed
            // word.
            if (start < text.Length)
            {
                var nt = text[start..].Trim();

                if (!string.IsNullOrWhiteSpace(nt))
                {
                    var nw = new VocabularyFilterWord(nt, start, text.Length, false);
                    result.Add(nw);
                }
            }

            return result;
        }

        private IList<VocabularyFilterWord> ValidateWithPredictions(string text)
        {
            IList<VocabularyFilterWord> parsedWords = ParseWords(text);

            // No words means nothing to validate or predict, so the cache and the predictions are
            // both reset.
            if (parsedWords.Count == 0)
            {
                _previouslyValidated.Clear();
                _vocabPlannerPredictionManager.UpdatePredictions(null);
                return parsedWords;
            }

            foreach (var parsedWord in parsedWords)
            {
                if (_previouslyValidated.TryGetValue(parsedWord, out var foundWord))
                {
                    parsedWord.IsValid = foundWord.IsValid;
                }
                else
                {
                    // When no service is bound, new words count as invalid.
                    parsedWord.IsValid = VocabPlannerService?.IsWordValid(parsedWord.Text) ?? false;
                }
            }

            _previouslyValidated = parsedWords.ToHashSet();

            // The word being typed: the first word for right-to-left text, the last word
            // otherwise.
            var relevantWord = _isRightToLeft ? parsedWords[0] : parsedWords[parsedWords.Count - 1];

            // A word already ended by a comma gets no predictions.
            if (relevantWord.Completed)
            {
                _vocabPlannerPredictionManager.UpdatePredictions(null);
                return parsedWords;
            }

            // The remaining words, in their order, are passed as context for the prediction.
            var otherWords = (_isRightToLeft ? parsedWords.Skip(1) : parsedWords.Take(parsedWords.Count -1)).Select(w => w.Text).ToList();

            // Null when no service is bound, in which case null is passed on to the prediction
            // manager below.
            var predictions = VocabPlannerService?.GetPredictions(relevantWord.Text, otherWords, 3).ToArray();

            // Predictions are published only when the parsed text still matches the current box
            // text, ignoring case. Otherwise the manager keeps what it had before.
            if (string.Equals(RawWords, text, StringComparison.OrdinalIgnoreCase))
            {
                _vocabPlannerPredictionManager.UpdatePredictions(predictions);
            }

            return parsedWords;
        }
    }
}
