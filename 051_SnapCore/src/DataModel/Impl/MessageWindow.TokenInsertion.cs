/*
 * Builds and edits the message as two parallel sequences: sentences made of word tokens
 * (_sentences) and symbol tokens that group those words (_symbolTokens). The small structs
 * describe text and symbol highlights, carets and token positions over that content. Insert may
 * first merge the last existing word with the first incoming one into a contraction. It then
 * routes the words through InsertTokens, either re-grouping them with trailing context by
 * auto-symbolation or storing them under one image. After that it applies grammar updates to the
 * last sentence, raises the token update and optionally speaks the newly added tail. The remaining
 * helpers undo audio attachments, track whether a pending inflector still fits the sentence, and
 * dump or clear the contents when an inconsistency is reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using BritezaRange = Briteza.DataStructures.BritezaRange<int>;

namespace Snap.Core.DataModel.Impl
{
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// A highlight over the message text, paired with whether speech is running; the two
        /// statics differ only in IsSpeaking and both use an empty range at location 0.
        /// </summary>
        public struct TextTokenHighlight
        {
            public static TextTokenHighlight None = new TextTokenHighlight(new BritezaRange(0, 0), false);
            public static TextTokenHighlight NoHighlightButSpeaking = new TextTokenHighlight(new BritezaRange(0, 0), isSpeaking:true);

            public TextTokenHighlight(BritezaRange highlightRange, bool isSpeaking)
            {
                HighlightRange = highlightRange;
                IsSpeaking = isSpeaking;
            }

            public BritezaRange HighlightRange { get; }
            public bool IsSpeaking { get; }
        }

        /// <summary>
        /// A highlight over symbol tokens, given as each token with its range plus the index of the
        /// first highlighted symbol token.
        /// </summary>
        public struct SymbolTokenHighlight
        {
            private static readonly IReadOnlyList<Tuple<ISymbolToken, BritezaRange>> EmptyTokensAndRanges =
                    new List<Tuple<ISymbolToken, BritezaRange>>();
            /// <summary>
            /// An index of -1 with an empty list means nothing is highlighted;
            /// NoHighlightButSpeaking keeps that meaning but sets IsSpeaking.
            /// </summary>
            public static SymbolTokenHighlight None = new SymbolTokenHighlight(-1, EmptyTokensAndRanges, false);
            public static SymbolTokenHighlight NoHighlightButSpeaking = new SymbolTokenHighlight(-1, EmptyTokensAndRanges, isSpeaking: true);

            private readonly IReadOnlyList<Tuple<ISymbolToken, BritezaRange>> _symbolTokensAndRanges;
            private readonly int _firstSymbolTokenIndex;

            public SymbolTokenHighlight(int firstSymbolTokenIndex, IReadOnlyList<Tuple<ISymbolToken, BritezaRange>> tokensAndRanges, bool isSpeaking)
            {
                _symbolTokensAndRanges = tokensAndRanges;
                _firstSymbolTokenIndex = firstSymbolTokenIndex;
                IsSpeaking = isSpeaking;
            }

            /// <summary>
            /// A default-constructed struct holds a null list, so this falls back to the shared
            /// empty list and callers can always enumerate the result.
            /// </summary>
            public IReadOnlyList<Tuple<ISymbolToken, BritezaRange>> SymbolTokensAndRanges =>
                _symbolTokensAndRanges ?? EmptyTokensAndRanges;

            /// <summary>
            /// For a default-constructed struct the list is null, so this returns -1 rather than
            /// the field's default 0, which makes default behave like None.
            /// </summary>
            public int FirstSymbolTokenIndex
            {
                get
                {
                    if (_symbolTokensAndRanges != null)
                    {
                        return _firstSymbolTokenIndex;
                    }
                    return -1;
                }
            }

            public bool IsSpeaking { get; }

            /// <summary>
            /// Set when a highlighted symbol stands for a word: its text has a letter or digit.
            /// </summary>
            public bool IsWord => SymbolTokensAndRanges.Any(t => t.Item1.Text.Any(char.IsLetterOrDigit));
        }

        /// <summary>
        /// A caret over the text whose Position is a range: zero length is a plain insertion point,
        /// any other length is a selection.
        /// </summary>
        public struct TextCaret
        {
            public BritezaRange Position { get; private set; }
            public bool Overtype { get; private set; }
            public bool Selection => Position.Length != 0;
            /// <summary>
            /// The end of the range, where the caret effectively sits: Location 5 and Length 3 give
            /// 8, and a zero-length caret gives its Location.
            /// </summary>
            public int EffectiveIndex => Position.Location + Position.Length;

            /// <summary>
            /// Returns the normalized range as a start and an exclusive end, so callers get the
            /// bounds in start-to-end order regardless of how Position is stored.
            /// </summary>
            public (int Location, int ExclusiveEnd) GetOrderedIndices()
            {
                BritezaRange normalized = Position.Normalize();
                return (normalized.Location, normalized.Location + normalized.Length);
            }

            public static TextCaret Factory(int location, bool overtype)
            {
                return new TextCaret {Position = new BritezaRange(location, 0), Overtype = overtype};
            }

            public static TextCaret Factory(int location, int length, bool overtype)
            {
                return new TextCaret {Position = new BritezaRange(location, length), Overtype = overtype};
            }

            /// <summary>
            /// Moves the range without resizing it: Location 4 and Length 2 advanced by 3 become
            /// Location 7 and Length 2, with Overtype kept.
            /// </summary>
            public static TextCaret Advance(TextCaret source, int offset)
            {
                return new TextCaret()
                {
                    Position = new BritezaRange(source.Position.Location + offset, source.Position.Length),
                    Overtype = source.Overtype
                };
            }

            /// <summary>
            /// Resizes from a fixed Location: Location 4 and Length 2 grown by 3 become Length 5,
            /// so EffectiveIndex goes from 6 to 9; a negative amount shrinks the range.
            /// </summary>
            public static TextCaret Grow(TextCaret source, int amount)
            {
                return new TextCaret()
                {
                    Position = new BritezaRange(source.Position.Location, source.Position.Length + amount),
                    Overtype = source.Overtype
                };
            }

            /// <summary>
            /// Copies the position unchanged and replaces only the overtype flag.
            /// </summary>
            public static TextCaret WithOvertype(TextCaret source, bool overtype)
            {
                return new TextCaret()
                {
                    Position = new BritezaRange(source.Position.Location, source.Position.Length),
                    Overtype = overtype
                };
            }
        }

        /// <summary>
        /// A caret over symbol tokens: the index of the current symbol token plus each token with
        /// its range; None uses -1 and no positions.
        /// </summary>
        public struct SymbolCaret
        {
            public static readonly SymbolCaret None = Factory(-1, Enumerable.Empty<(ISymbolToken, BritezaRange)>(), false);
            public (int SymbolTokenIndex, IReadOnlyList<(ISymbolToken, BritezaRange)> TokenPositions) Position { get; private set; }
            public bool Overtype { get; private set; }

            public static SymbolCaret Factory(
                int symbolTokenIndex,
                IEnumerable<(ISymbolToken, BritezaRange)> tokenPositions,
                bool overtype)
            {
                // ToList materializes the given sequence into a new list, so a lazily evaluated
                // input is read once, at creation.
                return new SymbolCaret
                {
                    Position = (symbolTokenIndex, tokenPositions.ToList()),
                    Overtype = overtype
                };
            }
        }

        /// <summary>
        /// Appends incoming words to the end of the message. nLastTokensToSpeak counts words
        /// already at the end of the last sentence that should be spoken along with the new ones,
        /// and willSpeakAction is forwarded to the speech call.
        /// </summary>
        private void Insert(IReadOnlyList<IWordToken> wordTokens,
            ILanguageModel languageModel,
            IBritezaImage image,
            bool speak,
            ContractionUsage requestedContractionUsage,
            int nLastTokensToSpeak,
            Action<IReadOnlyList<IWordToken>> willSpeakAction)
        {
            //
            // Determine whether transforming this input into a contraction is necessary
            //
            SymbolToken lastSymbolToken = _symbolTokens.LastOrDefault();

            // A contraction is only tried when a last symbol token exists, shares the incoming
            // words' language model and holds at least one word.
            if (lastSymbolToken != null && lastSymbolToken.LanguageModel == languageModel && lastSymbolToken.Count > 0)
            {
                IWordToken lastWordToken = lastSymbolToken.Last();
                bool wasAutoSymbolated;
                // The language model is asked whether the last existing word and the first
                // incoming word form a contraction; a null result means no merge, and the out
                // values give its usage and whether it was auto-symbolated.
                IWordToken contraction = languageModel.TryGetContraction(
                    lastWordToken,
                    wordTokens.First(),
                    out ContractionUsage contractionUsage,
                    out wasAutoSymbolated);

                if (contraction != null)
                {
                    bool deterministicMatch = false;
                    // A usage of Mandatory merges unconditionally. Other usages merge only when they
                    // do not rank above the requested usage and the shape test below holds.
                    if (contractionUsage == ContractionUsage.Mandatory)
                    {
                        deterministicMatch = true;
                    }
                    else if (contractionUsage <= requestedContractionUsage)
                    {
                        // The shape test passes when the last symbol token holds one word or was
                        // auto-symbolated, and the incoming list holds one word or comes without
                        // an image. For example, a two-word symbol token from a picture followed
                        // by one new word fails the test and no merge happens.
                        bool bothFoundInSymsAreSingleNonAutosymTokens =
                            (lastSymbolToken.Count == 1 || lastSymbolToken.AutoSymbolated) &&
                            (wordTokens.Count == 1 || image == null);
                        deterministicMatch = bothFoundInSymsAreSingleNonAutosymTokens;
                    }

                    if (deterministicMatch)
                    {
                        // The last symbol token and its words are taken off the end of both
                        // sequences, so they can be inserted again below with the contraction in
                        // place of the final word.
                        _symbolTokens.RemoveLast(1);
                        _sentences.Last().RemoveLast(lastSymbolToken.Count);

                        // The contraction takes over the replaced word's leading and trailing
                        // whitespace and its format, so the visible spacing and style stay the
                        // same.
                        contraction.CopyWhitespace(lastWordToken, WhitespaceEdge.Leading)
                            .CopyWhitespace(lastWordToken, WhitespaceEdge.Trailing)
                            .CopyFormat(lastWordToken);

                        // Reset to zero because the removed words now sit inside wordTokens and
                        // would otherwise be counted twice when the new word count is added below.
                        nLastTokensToSpeak = 0;
                        // Example: a last symbol token [A, B] and incoming [C, D], where B and C
                        // contract to X, become [A, X, D].
                        wordTokens = lastSymbolToken.ExceptLast().Concat(contraction.AsEnumerable())
                            .Concat(wordTokens.Skip(1)).ToList();

                        // An auto-symbolated contraction drops the image so the merged words go
                        // through auto-symbolation; otherwise the merged words keep the removed
                        // symbol token's image.
                        image = wasAutoSymbolated ? null : lastSymbolToken.Image;
                    }
                }
            }

            //
            // Build the new SentenceToken
            //
            nLastTokensToSpeak += wordTokens.Count;
            // Words without an image are auto-symbolated only in batches under
            // MaxAutoSymbolateTokensAtOnce (30). A larger batch takes the image overload, which
            // with a null image falls back to plain per-word insertion.
            if (image == null && wordTokens.Count < MaxAutoSymbolateTokensAtOnce)
            {
                InsertTokens(wordTokens, languageModel, autoSymbolate: true);
            }
            else
            {
                InsertTokens(wordTokens, languageModel, image);
            }

            // Covers the last nLastTokensToSpeak words of the last sentence: a sentence of 7 words
            // with 3 to speak gives Location 4 and Length 3.
            var lastNTokensRange = new BritezaRange(_sentences.Last().Count() - nLastTokensToSpeak, nLastTokensToSpeak);

            // Grammar updates may rewrite the sentence's tail and adjust the range passed by
            // reference; a true result means the adjusted length should replace the counted one.
            bool grammarWasApplied = ApplyGrammarUpdatesToLastSentence(ref lastNTokensRange);

            // Listeners are notified before any speech and whether or not speak is set.
            OnUpdateTokens();

            //
            // Now that everything is settled, do we want to speak?
            //
            if (speak)
            {
                if (grammarWasApplied)
                {
                    nLastTokensToSpeak = lastNTokensRange.Length;
                }

                // Speech starts only when there are words to speak; the word count is converted to
                // a range in the text before it is spoken.
                if (nLastTokensToSpeak != 0)
                {
                    var rangeToSpeak = GetRangeInTextContentsForLastWordTokens(nLastTokensToSpeak);
                    SpeakTextAtRange(rangeToSpeak, false, willSpeakAction);
                }
            }
        }

        /// <summary>
        /// Passes the window's Autocapitalize property as the capitalization choice.
        /// </summary>
        private void InsertTokens(IReadOnlyList<IWordToken> wordTokens, ILanguageModel languageModel, bool autoSymbolate = true)
        {
            InsertTokens(wordTokens, languageModel, autoSymbolate, Autocapitalize);
        }

        private void InsertTokens(IReadOnlyList<IWordToken> wordTokens, ILanguageModel languageModel, bool autoSymbolate, bool autoCapitalize)
        {
            // A null language model or an empty word list leaves both sequences untouched.
            if (languageModel == null)
            {
                return;
            }

            if (wordTokens.Count == 0)
            {
                return;
            }

            // Removes the given context words from the end of the last sentence and appends them
            // again joined with the new words, so the sentence sequence can regroup them; a null
            // or empty context appends only the new words.
            void AmalgamateWords(IReadOnlyList<IWordToken> symbolMatchWords, IEnumerable<IWordToken> newWords)
            {
                IEnumerable<IWordToken> amalgamation;
                if (symbolMatchWords != null && symbolMatchWords.Count > 0)
                {
                    _sentences.Last().RemoveLast(symbolMatchWords.Count);
                    amalgamation = symbolMatchWords.Concat(newWords);
                }
                else
                {
                    amalgamation = newWords;
                }

                _sentences.Append(amalgamation, languageModel, autoCapitalize);
            }

            // Without auto-symbolation every word enters the sentences and also becomes its own
            // symbol token, with no image and no binding.
            if (!autoSymbolate)
            {
                foreach (IWordToken word in wordTokens)
                {
                    _sentences.Append(word, languageModel, autoCapitalize);
                    _symbolTokens.Append(word, image: null, languageModel, autoSymbolated: false, tokenBinding: TokenBinding.None);
                }
                return;
            }

            // The words returned here are the trailing auto-symbolated words, taken up to 5 for
            // this language model, that will be matched again together with the new words; with no
            // symbol tokens the result is null.
            IReadOnlyList<IWordToken> symbolMatchWords =
                _symbolTokens.Count > 0 ? _symbolTokens.RemoveLastAutoSymbolated(languageModel, 5) : null;

            // With nothing to rematch, the whole last sentence, if there is one, serves as
            // context, so its words are re-appended together with the new ones.
            if (symbolMatchWords == null || symbolMatchWords.Count <= 0)
            {
                //
                // No symbols, but maybe the first word(s) in the sentence is(are) a partial match, so find that context
                //
                if (_sentences.Count > 0)
                {
                    AmalgamateWords(_sentences.Last().ToList(), wordTokens);
                }
                else
                {
                    AmalgamateWords(EmptyWordTokens, wordTokens);
                }

                return;
            }

            IReadOnlyList<IWordToken> inSentenceStrictContextMatchingWords = null;

            // Walks sentences from the last backwards, subtracting each sentence's word count
            // until one holds all the words still to match; the words before them form the
            // context. Example: 2 words to match in a last sentence of 6 give the first 4 words as
            // context.
            int nWordsToMatch = symbolMatchWords.Count;
            for (int i = _sentences.Count - 1; i >= 0; i--)
            {
                SentenceToken sentenceToken = _sentences[i];
                if (nWordsToMatch > sentenceToken.Count)
                {
                    nWordsToMatch -= sentenceToken.Count;
                    continue;
                }

                inSentenceStrictContextMatchingWords = sentenceToken.Take(sentenceToken.Count - nWordsToMatch).ToList();
                // A context that already forms a complete sentence is replaced by the empty list,
                // so it is left in place and not merged with the new words.
                if (languageModel.IsCompleteSentence(inSentenceStrictContextMatchingWords))
                {
                    inSentenceStrictContextMatchingWords = EmptyWordTokens;
                }
                break;
            }

            // If no sentence held enough words, the context stays null and AmalgamateWords appends
            // without removing anything.
            AmalgamateWords(inSentenceStrictContextMatchingWords, symbolMatchWords.Concat(wordTokens));
        }

        /// <summary>
        /// Passes the window's Autocapitalize property as the capitalization choice.
        /// </summary>
        private void InsertTokens(IReadOnlyList<IWordToken> wordTokens, ILanguageModel languageModel, IBritezaImage image)
        {
            InsertTokens(wordTokens, languageModel, image, Autocapitalize);
        }

        private void InsertTokens(IReadOnlyList<IWordToken> wordTokens, ILanguageModel languageModel, IBritezaImage image, bool autoCapitalize)
        {
            if (languageModel == null)
            {
                return;
            }

            // With an image, the whole list becomes a single symbol token carrying that image;
            // without one it falls back to one plain symbol token per word.
            if (image != null)
            {
                _sentences.Append(wordTokens, languageModel, autoCapitalize);
                _symbolTokens.Append(wordTokens, image, languageModel, autoSymbolated: false, tokenBinding: TokenBinding.None);
            }
            else
            {
                InsertTokens(wordTokens, languageModel, false, autoCapitalize);
            }
        }

        /// <summary>
        /// Logs the message, dumps the full contents, then clears the window through DoClear with
        /// false.
        /// </summary>
        private void HandleInternalInconsistency(string message)
        {
            _logger.LogError(message);
            LogDebugContents();
            DoClear(false);
        }

        /// <summary>
        /// Writes one line for the whole sentence text, then one line per sentence and one per
        /// word, then the same for symbol tokens; a neutral language model is shown as "NEUT".
        /// </summary>
        private void LogDebugContents()
        {
            string lmName(ILanguageModel lm)
                => lm is NeutralLanguageModel ? "NEUT" : lm.Name;

            _logger.LogInformation("STS - " + _sentences.Text);
            foreach (SentenceToken st in _sentences)
            {
                _logger.LogInformation("\tST(" + lmName(st.LanguageModel) + ") - " + st.Text);
                foreach (IWordToken wt in st)
                {
                    _logger.LogInformation($"\t\tWT - {wt}");
                }
            }
            _logger.LogInformation("SYMTS - " + _symbolTokens.Text);
            foreach (SymbolToken symToken in _symbolTokens)
            {
                _logger.LogInformation("\tSYMT(" + lmName(symToken.LanguageModel) + ") - " + symToken.Text);
                foreach (IWordToken wt in symToken)
                {
                    _logger.LogInformation($"\t\tWT - {wt}");
                }
            }
        }

        /// <summary>
        /// Upper bound, exclusive, on how many words Insert will auto-symbolate in one call.
        /// </summary>
        private static readonly int MaxAutoSymbolateTokensAtOnce = 30;
        private static readonly int MaxUndoDepth = 20;
        private static readonly int MaxRedoDepth = 10;

        /// <summary>
        /// Clears only when a clear is pending and the ClearOnInsertAfterSpeaking setting is on;
        /// the pending flag is reset either way, so it applies to one insert at most.
        /// </summary>
        private void ClearOnInsertIfNecessary()
        {
            if (_clearOnNextInsert && ClearOnInsertAfterSpeaking)
            {
                Clear();
            }

            _clearOnNextInsert = false;
        }

        /// <summary>
        /// Feeds each sentence's text to its own language model's word predictor, so sentences in
        /// different models update different predictors.
        /// </summary>
        private void UpdateWordPredictionModels(IEnumerable<SentenceToken> forSentences)
        {
            foreach (SentenceToken sentence in forSentences)
            {
                sentence.LanguageModel.WordPredictor.UpdateDynamicModel(sentence.Text);
            }
        }

        /// <summary>
        /// A zero-length range at location 0 is how the text is left with no highlight.
        /// </summary>
        private void ClearHighlight()
        {
            HighlightTextAtRange(new BritezaRange(0, 0));
        }

        private void ClearSecondaryDisplayHighlight()
        {
            UpdateSecondaryDisplayHighlightTextRange(new BritezaRange(0, 0));
        }

        /// <summary>
        /// Only runs when the secondary display is enabled; the update is not awaited but handed to
        /// FireAndForget with the logger.
        /// </summary>
        private void UpdateSecondaryDisplayHighlightTextRange(BritezaRange range)
        {
            if (SecondaryDisplayController.Enabled)
            {
                SecondaryDisplayController.UpdateHighlightTextRange(range).FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Strips trailing audio attachments belonging to one attachment value, walking backwards
        /// word by word and then into earlier sentences. A word without an attachment, or with an
        /// attachment that does not continue the run, stops the walk. Note that i starts at the
        /// last sentence index whatever sentence is passed in.
        /// </summary>
        private void RemoveAudioAttachments(SentenceToken sentence)
        {
            if (sentence == null)
            {
                return;
            }

            int i = _sentences.Count - 1;
            SentenceToken currentSentence = sentence;
            AudioAttachment unconsumedAudioAttachment = null;
            while (currentSentence != null)
            {
                for (int j = currentSentence.Count - 1; j >= 0; j--)
                {
                    IWordToken token = currentSentence[j];
                    AudioAttachment attachment = token.GetAudioAttachment();
                    if (attachment != null)
                    {
                        if (unconsumedAudioAttachment != null)
                        {
                            // A further attachment continues the run only when it has the same
                            // value and either the previously seen position ranks above it or both
                            // carry Middle; it is then removed and becomes the new reference.
                            if (unconsumedAudioAttachment.Value == attachment.Value)
                            {
                                if (unconsumedAudioAttachment.Position > attachment.Position ||
                                    (unconsumedAudioAttachment.Position.HasFlag(AudioAttachmentPosition.Middle) &&
                                     attachment.Position.HasFlag(AudioAttachmentPosition.Middle)))
                                {
                                    unconsumedAudioAttachment =
                                        new AudioAttachment(attachment.Value, attachment.Position);
                                    token.RemoveAttachment(attachment);
                                    continue;
                                }
                            }
                            unconsumedAudioAttachment = null;
                            break;
                        }
                        unconsumedAudioAttachment = new AudioAttachment(attachment.Value, attachment.Position);
                        token.RemoveAttachment(attachment);
                    }
                    else
                    {
                        unconsumedAudioAttachment = null;
                        break;
                    }
                }

                // If a run is still open after the sentence's first word, the walk continues into
                // the previous sentence unless the open attachment carries Start, which marks the
                // beginning of the run.
                if (unconsumedAudioAttachment != null)
                {
                    if (unconsumedAudioAttachment.Position.HasFlag(AudioAttachmentPosition.Start))
                    {
                        currentSentence = null;
                    }
                    else
                    {
                        currentSentence = i > 0 ? _sentences[--i] : null;
                    }
                }
                else
                {
                    currentSentence = null;
                }
            }
        }

        /// <summary>
        /// Shared empty list, used as a context that removes nothing from the sentence.
        /// </summary>
        private static readonly IReadOnlyList<IWordToken> EmptyWordTokens = new List<IWordToken>();

        /// <summary>
        /// Finishes any word being edited, deletes the last word by its inflection-source binding,
        /// reapplies grammar and moves the caret to the end. When the context's last leading token
        /// and first trailing token are bound as inflection source, the first trailing token is
        /// marked to be discarded before autospacing.
        /// </summary>
        private void DoInsertPreviousWord(ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior)
        {
            if (_wordIsCurrentlyBeingEdited)
            {
                _wordIsCurrentlyBeingEdited = false;
                RetokenizeLastWord();
                ClearControlState(false);
                _editingState = null;
            }

            if (context.LanguageModel.AreBound(
                context.LeadingContextTokens.LastOrDefault(),
                context.TrailingContextTokens.FirstOrDefault(),
                TokenBinding.InflectionSource))
            {
                firstTrailingTokenBehavior = TrailingTokenBehavior.Discard;
            }

            DoDeleteLastWord(TokenBinding.InflectionSource);

            // The grammar call needs a range by reference; a zero range is passed and its adjusted
            // value is ignored.
            BritezaRange _ = new BritezaRange(0, 0);
            ApplyGrammarUpdatesToLastSentence(ref _);
            // Places a zero-length caret at the end of the text, measured in code points, and
            // keeps the current overtype mode.
            Caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), Caret.Overtype);

            TryAddAutospace(context, firstTrailingTokenBehavior);
        }

        /// <summary>
        /// A snapshot of the sentences, symbol tokens, caret and history, taken together so they
        /// can be restored as a set.
        /// </summary>
        private class Stash
        {
            public IReadOnlyList<SentenceToken> Sentences { get; set; }
            public IReadOnlyList<SymbolToken> SymbolTokens { get; set; }
            public TextCaret TextCaret { get; set; }
            public StatefulCollection History { get; set; }
        }

        /// <summary>
        /// Keeps an inflector usable only while the sentence in its language model still begins
        /// with the very same word objects it started with and the supplied check still passes.
        /// </summary>
        private class StickyInflector
        {
            private readonly IReadOnlyList<IWordToken> _initialContext;
            private readonly Action<bool> _onValidityChanged;
            private readonly Func<IReadOnlyList<IWordToken>, int, bool> _validateFunc;

            /// <summary>
            /// Starts false, so setting IsValid to true in the constructor already fires the
            /// callback once with true.
            /// </summary>
            private bool _isValid;

            public StickyInflector(IInflector inflector, IEnumerable<IWordToken> initialContext,
                Func<IReadOnlyList<IWordToken>, int, bool> validateFunc, Action<bool> onValidityChanged)
            {
                Inflector = inflector;
                _initialContext = initialContext.ToList();
                _validateFunc = validateFunc;
                _onValidityChanged = onValidityChanged;
                IsValid = true;
            }

            public IInflector Inflector { get; }

            /// <summary>
            /// The callback fires only when the value actually changes.
            /// </summary>
            public bool IsValid
            {
                get => _isValid;
                private set
                {
                    if (_isValid == value)
                    {
                        return;
                    }

                    _isValid = value;
                    _onValidityChanged?.Invoke(_isValid);
                }
            }

            public void Invalidate()
            {
                IsValid = false;
            }

            /// <summary>
            /// Once invalid it stays invalid, since nothing here sets it back to true. The check
            /// fails on another language model, a shorter sentence, or any leading word that is not
            /// the same object. Otherwise validateFunc decides, given the count of initial words: 3
            /// initial words in a 5-word sentence call it with 3.
            /// </summary>
            public bool Validate(SentenceToken currentContext)
            {
                if (IsValid)
                {
                    if (currentContext.LanguageModel != Inflector.LanguageModel)
                    {
                        return IsValid = false;
                    }

                    if (currentContext.Count < _initialContext.Count)
                    {
                        return IsValid = false;
                    }

                    int i;
                    for (i = 0; i < _initialContext.Count; i++)
                    {
                        if (!ReferenceEquals(_initialContext[i], currentContext[i]))
                        {
                            return IsValid = false;
                        }
                    }

                    IsValid = _validateFunc.Invoke(currentContext, i);
                }

                return IsValid;
            }
        }

        /// <summary>
        /// Locates a point in the message by sentence index, word index within that sentence and
        /// split index; None sets all three to -1.
        /// </summary>
        private struct TokenPosition
        {
            public int SentenceIndex { get; private set; }
            public int TokenIndex { get; private set; }
            public int SplitIndex { get; private set; }
            public static TokenPosition None = Factory(-1, -1, -1);

            public static TokenPosition Factory(int sentenceIdx, int tokenIdx, int splitIdx)
            {
                return new TokenPosition {SentenceIndex = sentenceIdx, TokenIndex = tokenIdx, SplitIndex = splitIdx};
            }

            /// <summary>
            /// The word the position is in, as the sentence sequence names it.
            /// </summary>
            public static implicit operator (int SentenceIndex, int TokenIndex)(TokenPosition position)
            {
                return (position.SentenceIndex, position.TokenIndex);
            }
        }

        /// <summary>
        /// A settable token context around the caret; None has empty leading and trailing lists and
        /// no language model or split position.
        /// </summary>
        private class TokenContextForCaret : ITokenContext
        {
            public static readonly TokenContextForCaret None = new TokenContextForCaret();
            public IReadOnlyList<IWordToken> LeadingContextTokens { get; set; } = new List<IWordToken>();
            public IReadOnlyList<IWordToken> TrailingContextTokens { get; set; } = new List<IWordToken>();
            public ILanguageModel LanguageModel { get; set; }
            public SplitPosition? SplitPosition { get; set; }
        }

        /// <summary>
        /// Pairs ClearOnInsertAfterSpeaking and Autocapitalize on this window with the user
        /// settings ClearMessageWindowOnInsertAfterSpeaking and AutocapitalizeMessageWindow.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MessageWindow, UserSettings> UserSettingsBindingDescription
            = new SimpleOneWayBindingDescription<MessageWindow, UserSettings>
            {
                {m => m.ClearOnInsertAfterSpeaking, s => s.ClearMessageWindowOnInsertAfterSpeaking},
                {m => m.Autocapitalize, s => s.AutocapitalizeMessageWindow}
            };

        private partial class SymbolTokenStash: IReadOnlyList<IWordToken>
        {
            /// <summary>
            /// A growable word list with an image and an auto-symbolated flag, exposed read-only
            /// except through Append.
            /// </summary>
            private readonly List<IWordToken> _tokens;

            public SymbolTokenStash()
            {
                _tokens = new List<IWordToken>();
            }

            public SymbolTokenStash(IEnumerable<IWordToken> tokens)
            {
                // Copies the given words into a new list; a null input gives an empty list.
                _tokens = tokens?.ToList() ?? new List<IWordToken>();
            }

            public IBritezaImage Image { get; set; }
            public bool AutoSymbolated { get; set; }

            public IEnumerator<IWordToken> GetEnumerator()
            {
                return _tokens.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public int Count => _tokens.Count;
            public IWordToken this[int index] => _tokens[index];

            public void Append(IWordToken token)
            {
                _tokens.Add(token);
            }

            public void Append(IReadOnlyList<IWordToken> tokens)
            {
                _tokens.AddRange(tokens);
            }
        }
    }
}
