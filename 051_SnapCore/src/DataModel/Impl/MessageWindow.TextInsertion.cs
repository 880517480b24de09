/*
 * Inserts text into the message at the caret: an accepted sentence field with its text attributes,
 * the word, grammar tokens or recording of a pressed button, or characters typed one at a time.
 * Each entry point passes a lambda to DoInsertWord or DoInsertCharacter; the lambda receives a
 * token context whose split position is Lead, Middle or Trail, plus a trailing-token behavior it
 * may change by reference. Inside the lambda the steps keep a fixed order: autospace removal,
 * PrepareToInsert, tokenizing, moving the whitespace at the caret, then either merging into the
 * last bound tokens or a plain Insert, and finally TryAddAutospace. The shared state is
 * _sentences, _caret and _wordIsCurrentlyBeingEdited, which carries a partly typed word across
 * character insertions until RetokenizeLastWord is called.
 */
#pragma warning disable 1591
// Implementation details are free to skip documentation for now.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;

namespace Snap.Core.DataModel.Impl
{
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        #region Fields and methods

        #region Message Edit Fields

        /// <summary>
        /// Inserts the text of the accepted sentence field, then reapplies that field's text
        /// attributes at the offset where its text now lies in the message.
        /// </summary>
        internal void Insert(string text, Common.IBritezaImage image, ILanguageModel defaultLanguageModel, bool speak, EditAcceptedSentenceInfoArg info)
        {
            // PrepareToInsert may replace this model by reference, so every later step uses the
            // model chosen for the context and not necessarily the default.
            var languageModel = defaultLanguageModel;

            var attributedText = info.SentenceField;

            // Receives the text of input that produced no word tokens.
            var orphanedWhitespace = string.Empty;

            // The whitespace is looked up in the message only when the caret index falls inside
            // it; otherwise it is null.
            var whitespaceAtCaret = _sentences.Text.GetCodePointLength() <= _caret.EffectiveIndex ?
                null /* whitespace is already set... */ :
                   _sentences.GetWhitespaceAndPreceedingTokenAtIndex(_caret.EffectiveIndex);

            // The whitespace at the caret is looked up before DoInsertWord runs, so it describes
            // the message as it was before the lambda's edits.
            DoInsertWord(
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    // Runs first so that the context and model it may substitute are the ones used
                    // for parsing.
                    PrepareToInsert(ref context, ref languageModel);

                    string wordTokenizeText;

                    // Each pair holds a whitespace string (Item1) and the word token that follows
                    // it (Item2); the out text becomes the trailing whitespace of the last token.
                    var wordTokensAndWhitespace = languageModel.WordParse(attributedText.Text, out wordTokenizeText);

                    // Each pair's whitespace becomes the leading whitespace of its own token.
                    var wordTokens = wordTokensAndWhitespace.Select(x => AttachWhitespace(x.Item2, x.Item1, WhitespaceEdge.Leading)).ToList();

                    // Input without words (empty or whitespace-only) leaves the message unchanged.
                    // Its whitespace is kept aside and this step returns before any autospace or
                    // whitespace is touched.
                    if (wordTokens.Count == 0)
                    {
                        orphanedWhitespace = wordTokenizeText;
                        return;
                    }

                    AttachWhitespace(wordTokens.Last(), wordTokenizeText, WhitespaceEdge.Trailing);

                    // Runs only after the empty-input return, so input without words leaves any
                    // autospace in place.
                    TryRemoveAutospace();

                    // Only Lead and Trail move the caret whitespace around the first new token;
                    // Middle is handled by the merge below.
                    if (context.SplitPosition == SplitPosition.Lead)
                    {
                        this.MoveLeadingWhitespace(context, languageModel, whitespaceAtCaret, wordTokens.First());
                    }

                    if (context.SplitPosition == SplitPosition.Trail)
                    {
                        this.MoveTrailingWhitespace(context, languageModel, whitespaceAtCaret, wordTokens.First());
                    }

                    // Defaults to the message length in code points before the insertion, which is
                    // where appended text starts; the branches below replace or adjust it.
                    var attributeOffset = _sentences.Text.GetCodePointLength();

                    // With the caret inside a word and an unchanged model, the preceding bound
                    // tokens and the first new token are fused into one token. A different model
                    // sends the text through the plain Insert instead.
                    if (context.SplitPosition == SplitPosition.Middle && ReferenceEquals(languageModel, context.LanguageModel))
                    {
                        ModifyLastBoundWordTokens(
                            (IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate) =>
                            {
                                resymbolate = true;

                                var combinedText = lastTokens.Select(t => t.Text).Combine(string.Empty);

                                // For example, last tokens "dr" and "." with first new word
                                // "seuss" give one token "dr.seuss", which takes the leading
                                // whitespace of "dr".
                                var combinedToken = model.FactoryWordToken(combinedText + wordTokens.First().Text)
                                    .CopyWhitespace(lastTokens.First(), WhitespaceEdge.Leading);

                                attributeOffset += combinedText.GetCodePointLength();

                                // Copy format from each last token to the corresponding range of combined token
                                {
                                    // The offset grows by each token's code-point length, so each
                                    // token's format lands on its own range: "dr" at 0, "." at 2,
                                    // "seuss" at 3.
                                    var offset = 0;

                                    foreach (var token in lastTokens.Concat(wordTokens.First().AsEnumerable()))
                                    {
                                        combinedToken.CopyFormat(token, offset);

                                        offset += token.Text.GetCodePointLength();
                                    }
                                }

                                // The returned list replaces the last bound tokens: the fused
                                // token, then the remaining new words unchanged.
                                var newTokens = combinedToken.AsEnumerable().Concat(wordTokens.Skip(1)).ToList();

                                return newTokens;
                            }
                        );

                        // We don't want to attempt a prediction and we don't want to change the binding.
                        firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                    }

                    else
                    {
                        // The plain path passes no image, DietSpeakFormContractions and zero final
                        // tokens to speak.
                        Insert(wordTokens, languageModel, null, speak, ContractionUsage.DietSpeakFormContractions, 0, null);

                        // The attribute offset is recomputed from where the first new token now
                        // lies. First throws InvalidOperationException if no sentence contains
                        // that token.
                        var lastSentence = _sentences.First(s => s.Contains(wordTokensAndWhitespace.First().Item2));

                        var indexOfFirst = lastSentence.IndexOf(wordTokensAndWhitespace.First().Item2);

                        var sentenceIndex = _sentences.IndexOf(lastSentence);
                        var sentenceOffset = _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex).Location;
                        var indexOfFirstInContext = lastSentence.GetRangeInTextForTokenAtIndex(indexOfFirst).Location;

                        // Steps back over the token's leading whitespace so the offset marks the
                        // start of the parsed text. Example: a sentence starting at 10, a token at
                        // 4 within it and one leading space give 13.
                        attributeOffset = sentenceOffset + indexOfFirstInContext - wordTokensAndWhitespace.First().Item1.Length;
                    }

                    // Runs once the text is in place and before attributes are set, using the
                    // behavior that the Middle branch may have set to Attach.
                    TryAddAutospace(context, firstTrailingTokenBehavior);

                    foreach (var pair in attributedText.GetTextRangesForAttributes(TextAttribute.All))
                    {
                        // Each attribute range of the field text is shifted into message
                        // coordinates; a range at 0 of length 4 with offset 13 becomes 13 to 17.
                        var newRange = pair.Item2.Offset(attributeOffset);

                        var textAttribute = pair.Item1;

                        _sentences.SetAttributesForTextRange(newRange, textAttribute);
                    }
                });
        }

        /// <summary>
        /// Inserts a pressed button's content: grammar tokens when the button's handler supplies
        /// them, otherwise its tokenized text. The insert may replace the last word, attach the
        /// button's recording and move the caret to the end.
        /// </summary>
        internal void Insert(string text, Common.IBritezaImage image, ILanguageModel defaultLanguageModel, bool speak, Button button,
            BritezaRange<int> leadingContextRange, BritezaRange<int> trailingContextRange, EntityModelMap entityModelMap)
        {
            // replaceLastWord marks that the button's word takes the place of the word at the
            // caret; nLastTokensToSpeak counts retokenized tokens to be spoken together with the
            // insert.
            var replaceLastWord = false;
            var nLastTokensToSpeak = 0;

            var languageModel = defaultLanguageModel;

            // The lookup uses the trailing context range's location rather than the caret; a
            // location of 0 or less gives null.
            var whitespaceAtCaret = trailingContextRange.Location <= 0 ?
                null :
                this._sentences.GetWhitespaceAndPreceedingTokenAtIndex(trailingContextRange.Location);

            DoInsertWord(
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    // Here autospace is removed before any replace decision or tokenizing.
                    TryRemoveAutospace();

                    // A recording-backed button pressed inside a word replaces that word and sets
                    // the trailing-token behavior to Discard.
                    if (button.IsMessageRecordingUsable && context.SplitPosition == SplitPosition.Middle)
                    {
                        replaceLastWord = true;
                        firstTrailingTokenBehavior = TrailingTokenBehavior.Discard;
                    }

                    if ((button.ContentType == ButtonContentType.Predictor ||
                         button.ContentType == ButtonContentType.Grammar))
                    {
                        if (context.SplitPosition == SplitPosition.Middle)
                        {
                            replaceLastWord = true;
                            firstTrailingTokenBehavior = TrailingTokenBehavior.Discard;
                        }

                        // If this is a predictor, the context.SplitPosition is Trail, there is at least one sentence, the caret lies within the last word
                        // and words are separated by a space, then we need to replace the last word. ( be careful that this occurs before I call Prepare to insert next )
                        if (button.ContentType == ButtonContentType.Predictor && context.SplitPosition == SplitPosition.Trail && this._sentences.Count > 0 && CaretIsInLastWord())
                        {
                            replaceLastWord = true;
                        }
                    }

                    // A word being typed one character at a time is retokenized unless it is about
                    // to be replaced, and the returned count says how many final tokens are spoken
                    // with the insert. The flag is cleared either way.
                    if (_wordIsCurrentlyBeingEdited)
                    {
                        if (!replaceLastWord)
                        {
                            nLastTokensToSpeak = RetokenizeLastWord();
                        }

                        _wordIsCurrentlyBeingEdited = false;
                    }

                    // Runs after the replace decisions, which read the context and caret before
                    // PrepareToInsert can change them.
                    PrepareToInsert(ref context, ref languageModel);

                    if (replaceLastWord)
                    {
                        // The last word is deleted only after PrepareToInsert, so the new tokens
                        // go where the deleted word was.
                        DoDeleteLastWord();
                    }

                    // The as cast yields null for any other handler, so those buttons fall through
                    // to tokenizing their text.
                    var grammarWordTokens = (button.ContentTypeHandler as Button.GrammarButtonHandler)?.GetWordTokens();

                    IReadOnlyList<IWordToken> wordTokens;

                    if (grammarWordTokens != null)
                    {
                        // Neutral language model can accept others without token factory transformations... The others cannot.

                        if (button.LanguageModel is NeutralLanguageModel && !(languageModel is NeutralLanguageModel))
                        {
                            // We do something similar with normal (untokenized) results.
                            wordTokens = grammarWordTokens.Select(wt => languageModel.FactoryWordToken(wt)).ToList();
                        }

                        else
                        {
                            // This mechanism makes full visual rendering in grammar possible, and handles most cases that don't result in a car wreck.
                            wordTokens = grammarWordTokens.ToList();
                        }
                    }
                    else
                    {
                        // Without grammar tokens the button's plain text is tokenized with the
                        // model chosen by PrepareToInsert.
                        wordTokens = languageModel.WordTokenize(text).ToList();
                    }

                    // With a recording, no retokenized tokens are counted for speaking, and every
                    // new token carries the recording.
                    if (button.IsMessageRecordingUsable)
                    {
                        nLastTokensToSpeak = 0;

                        AttachMessageRecording(wordTokens, button.MessageRecording);
                    }

                    if (context.SplitPosition == SplitPosition.Lead)
                    {
                        this.MoveLeadingWhitespace(context, languageModel, whitespaceAtCaret, wordTokens.First());
                    }

                    if (context.SplitPosition == SplitPosition.Trail)
                    {
                        this.MoveTrailingWhitespace(context, languageModel, whitespaceAtCaret, wordTokens.First());
                    }


                    // The same fusing as in the sentence insert, skipped when the last word is
                    // being replaced.
                    if (!replaceLastWord && context.SplitPosition == SplitPosition.Middle && ReferenceEquals(languageModel, context.LanguageModel))
                    {
                        ModifyLastBoundWordTokens(
                            (IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate) =>
                            {
                                resymbolate = true;

                                var combinedText = lastTokens.Select(t => t.Text).Combine(string.Empty);

                                var combinedToken = model.FactoryWordToken(combinedText + wordTokens.First().Text)
                                    .CopyWhitespace(lastTokens.First(), WhitespaceEdge.Leading);

                                // Copy format from each last token to the corresponding range of combined token
                                {
                                    var offset = 0;

                                    foreach (var token in lastTokens.Concat(wordTokens.First().AsEnumerable()))
                                    {
                                        combinedToken.CopyFormat(token, offset);

                                        offset += token.Text.GetCodePointLength();
                                    }
                                }

                                var newTokens = combinedToken.AsEnumerable().Concat(wordTokens.Skip(1)).ToList();

                                return newTokens;
                            }
                        );

                        // We don't want to attempt a prediction and we don't want to change the binding.
                        firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                    }

                    else
                    {
                        // Form contractions are used only when the language settings enable them
                        // for this model's name.
                        var contractionUsage = _ownerPageSet.LanguageSettingsCollection.GetFormContractionsEnabled(languageModel.Name) ? ContractionUsage.UseFormContractions : ContractionUsage.DietSpeakFormContractions;

                        Insert(wordTokens, languageModel, image, speak, contractionUsage, nLastTokensToSpeak, null);
                    }

                    if (replaceLastWord)
                    {
                        // After a replacement the caret goes to the end of the message text in
                        // code points, keeping its overtype mode.
                        Caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), Caret.Overtype);
                    }

                    TryAddAutospace(context, firstTrailingTokenBehavior);
                });
        }

        // Whether the caret lies within the last word (of the last sentence) and words are separated
        // by a space, so that a predictor's word replaces the last word.
        private bool CaretIsInLastWord()
        {
            var caretLocation = this._caret.EffectiveIndex;
            var sentenceIndex = this._sentences.Count - 1;
            var lastSentence = this._sentences[sentenceIndex];
            // The first sentence starts at 0, so its range lookup is skipped; later sentences are
            // shifted by their start offset.
            var sentencePositionLocation = sentenceIndex == 0 ? 0 : this._sentences.GetRangeInTextForTokenAtIndex(sentenceIndex).Location;
            // Requires a non-empty last sentence; the caller checks only that at least one
            // sentence exists.
            var lastDisplayWordRange = lastSentence.GetRangeInTextForTokenAtIndex(lastSentence.Count - 1).Offset(sentencePositionLocation);

            // Both ends are inclusive, so the caret directly after the word counts: a word at 6
            // with length 5 accepts caret positions 6 to 11.
            return caretLocation >= lastDisplayWordRange.Location && caretLocation <= (lastDisplayWordRange.Location + lastDisplayWordRange.Length) &&
                lastSentence.LanguageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal);
        }

        /// <summary>
        /// Gives every token an attachment of the same recording, marked by its place: Start,
        /// Middle and End for three tokens, or Start and End together for a single token. An empty
        /// list gets nothing.
        /// </summary>
        private static void AttachMessageRecording(IReadOnlyList<IWordToken> wordTokens, IBritezaSound recording)
        {
            for (var i = 0; i < wordTokens.Count; i++)
            {
                var audioAttachmentPosition = AudioAttachmentPosition.Middle;

                if (wordTokens.Count == 1)
                {
                    audioAttachmentPosition = AudioAttachmentPosition.Start | AudioAttachmentPosition.End;
                }

                else if (i == 0)
                {
                    audioAttachmentPosition = AudioAttachmentPosition.Start;
                }
                else if (i == (wordTokens.Count - 1))
                {
                    audioAttachmentPosition = AudioAttachmentPosition.End;
                }

                wordTokens[i].AddAttachment(new AudioAttachment(recording, audioAttachmentPosition), null);
            }
        }

        /// <summary>
        /// Inserts typed characters. Non-punctuation starts or continues the word in progress, and
        /// interword punctuation ends that word, retokenizes it and may speak it.
        /// </summary>
        internal void InsertCharacters(string characterString, int numCharactersToSpeak, Common.IBritezaSound recording, ILanguageModel defaultLanguageModel,
            System.Tuple<IWhitespace, IWordToken> whitespaceAtCaret, bool speakCharacters, bool speakWords, EntityModelMap entityModelMap)
        {
            var languageModel = defaultLanguageModel;

            DoInsertCharacter(
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    PrepareToInsertCharacter(ref context, ref languageModel);

                    // Transliteration may change numCharactersToSpeak by reference, so the later
                    // spoken count matches the transliterated text.
                    var transliteratedCharacters = TransliterateTextIfNecessary(languageModel, characterString, ref numCharactersToSpeak);

                    var characterToken = languageModel.FactoryWordToken(transliteratedCharacters);

                    // A recording is attached only outside a word; inside one it would split the
                    // word's audio.
                    if (recording != null && context.SplitPosition != SplitPosition.Middle)
                    {
                        characterToken.AddAttachment(
                            new AudioAttachment(recording, AudioAttachmentPosition.Start | AudioAttachmentPosition.End), null);
                    }

                    // All returns true when there are no characters, so an empty string counts as
                    // interword punctuation.
                    var isInterWordPunctuation = transliteratedCharacters.GetCharacters()
                        .All(languageModel.IsInterwordPunctuation);

                    if (isInterWordPunctuation)
                    {
                        TryRemoveAutospace();
                    }

                    if (context.SplitPosition == SplitPosition.Lead)
                    {
                        // Lead requires at least one trailing context token; First throws if there
                        // is none.
                        var whitespaceBeforeToken = context.TrailingContextTokens.First().GetWhitespace(WhitespaceEdge.Leading);

                        // Finds where the caret's whitespace sits within the next token's leading
                        // whitespace; null or not found means the end.
                        var whitespaceIndex = whitespaceAtCaret == null ? -1 : whitespaceBeforeToken.IndexOf(whitespaceAtCaret.Item1);

                        if (whitespaceIndex < 0)
                        {
                            whitespaceIndex = whitespaceBeforeToken.Count; // go to the end.
                        }

                        // An index of 0 or less means the caret sits directly against the next
                        // token, before any of its whitespace.
                        if (!_wordIsCurrentlyBeingEdited && context.LanguageModel.AreBound(context.LeadingContextTokens.LastOrDefault(), context.TrailingContextTokens.FirstOrDefault()) && whitespaceIndex <= 0)
                        {
                            _wordIsCurrentlyBeingEdited = true; // dr.seuss..Fish would otherwise be converted to dr.seuss..Fi<missing character>h...Should really be handled in grammars some how
                        }

                        // With the caret after all of that whitespace, the trailing token is
                        // attached rather than split off.
                        if (whitespaceIndex == whitespaceBeforeToken.Count)
                        {
                            firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                        }
                        this.MoveLeadingWhitespace(context, languageModel, whitespaceAtCaret, characterToken);

                    }

                    // Inside a word, the character always joins the word in progress.
                    if (context.SplitPosition == SplitPosition.Middle)
                    {
                        _wordIsCurrentlyBeingEdited = true;

                        firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                    }

                    if (context.SplitPosition == SplitPosition.Trail)
                    {
                        // Trail reads the trailing whitespace of the last token of the last
                        // sentence.
                        var whitespaceAfterToken = _sentences.Last().Last().GetWhitespace(WhitespaceEdge.Trailing);

                        if (isInterWordPunctuation)
                        {
                            // Punctuation typed right after the last token, with nothing or only
                            // spaces between them, removes the audio attachments of the last
                            // sentence.
                            if (whitespaceAfterToken.Count == 0 || whitespaceAfterToken.All(w => w.Value.Equals(" ")))
                            {
                                RemoveAudioAttachments(_sentences.LastOrDefault());
                            }
                        }

                        var whitespaceIndex = whitespaceAtCaret == null ? -1 : whitespaceAfterToken.IndexOf(whitespaceAtCaret.Item1);

                        if (whitespaceIndex < 0)
                        {
                            whitespaceIndex = whitespaceAfterToken.Count; // go to the end.
                        }

                        // Directly after the last token, with at most one last bound token, a
                        // plain character in a space-separated language starts word editing;
                        // otherwise the whitespace is moved.
                        if (whitespaceIndex <= 0 && _sentences.Last().GetLastBound().Count <= 1)
                        {
                            if (languageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal) &&
                                !_wordIsCurrentlyBeingEdited && !isInterWordPunctuation)
                            {
                                _wordIsCurrentlyBeingEdited = true;
                            }
                        }
                        else
                        {
                            this.MoveTrailingWhitespace(context, languageModel, whitespaceAtCaret, characterToken);
                        }
                    }

                    // Characters are spoken only when both flags allow it and the input is not
                    // interword punctuation.
                    speakCharacters = speakCharacters && speakWords && !isInterWordPunctuation;

                    if (_wordIsCurrentlyBeingEdited && (_sentences.Count > 0))
                    {
                        // Punctuation alone ends the word in progress: the word is retokenized,
                        // the punctuation is inserted after it, and that range is updated and
                        // spoken.
                        if (transliteratedCharacters.GetCharacters().All(c => languageModel.IsOnlyInterwordPunctuation(c)))
                        {
                            _wordIsCurrentlyBeingEdited = false;

                            var numLastTokensToSpeak = RetokenizeLastWord();

                            var characterTokenList = new List<IWordToken> { characterToken };

                            // We don't want to check for continuation because we expect InterWordPunctuation to kick us out of
                            // continuing a state anyway.
                            InsertTokens(characterTokenList, languageModel, true);

                            // Counts the punctuation token; if retokenizing returns 2, the range
                            // covers the last 3 tokens.
                            ++numLastTokensToSpeak;

                            var range = GetRangeInTextContentsForLastWordTokens(numLastTokensToSpeak);

                            // The range is passed by reference, so the grammar updates may change
                            // the span that is spoken next.
                            ApplyGrammarUpdatesToLastSentence(ref range);

                            TryAddAutospace(context, firstTrailingTokenBehavior);

                            ClearControlState(false);

                            // Speaking the whole sentence takes precedence over speaking the word.
                            if (BoundStateMachineSelectEngine.IsCurrentStateReadyToSpeak)
                            {
                                SpeakCurrentSentence(UtteranceType.SpeakSentenceAutomatically);
                            }

                            else if (speakWords)
                            {
                                SpeakTextAtRange(range, false);
                            }
                        }
                        else
                        {
                            // Any other character is added to the last bound tokens as a separate
                            // token with no binding; in this file the word is retokenized later,
                            // when punctuation arrives or a button inserts.
                            ModifyLastBoundWordTokens(
                                (IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate) =>
                                {
                                    resymbolate = true;

                                    return
                                        lastTokens.Concat(
                                                characterToken.AsEnumerable())
                                            .ToList();
                                }, TokenBinding.None);

                            ClearControlState(false);

                            if (BoundStateMachineSelectEngine.IsCurrentStateReadyToSpeak)
                            {
                                SpeakCurrentSentence(UtteranceType.SpeakSentenceAutomatically);
                            }
                            else if (speakCharacters)
                            {
                                SpeakLastCharacters(numCharactersToSpeak);
                            }
                        }
                    }
                    else
                    {
                        // With no word in progress, the character goes in as a new token, and
                        // non-punctuation starts a word.
                        var tokens = new List<IWordToken> { characterToken };

                        InsertTokens(tokens, languageModel);

                        if (!isInterWordPunctuation)
                        {
                            _wordIsCurrentlyBeingEdited = true;
                        }
                        else
                        {
                            TryAddAutospace(context, firstTrailingTokenBehavior);
                        }

                        // Only punctuation reaches this branch: it allows a commit and applies
                        // grammar updates with an empty range at 0.
                        if (!_wordIsCurrentlyBeingEdited)
                        {
                            _editingState.CanCommit = true;

                            var range = new BritezaRange<int>(0, 0);

                            ApplyGrammarUpdatesToLastSentence(ref range);
                        }

                        ClearControlState(false);

                        if (BoundStateMachineSelectEngine.IsCurrentStateReadyToSpeak)
                        {
                            SpeakCurrentSentence(UtteranceType.SpeakSentenceAutomatically);
                        }
                        else if (speakCharacters)
                        {
                            SpeakLastCharacters(numCharactersToSpeak);
                        }
                    }
                });
        }

        #endregion

        #endregion
    }
}
