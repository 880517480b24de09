/*
 * Performs the message window's caret edits on its token model: inflecting the last word,
 * splitting or joining it, inserting text, whitespace and line breaks, and backspacing. Most edits
 * run inside DoPerformOperationAtTextCaret, whose callback gets a token context telling whether
 * the caret sits before a token (Lead), inside one (Middle) or after the last one (Trail), plus a
 * ref TrailingTokenBehavior the callback sets. Word changes go through ModifyLastBoundWordTokens,
 * whose callback returns replacement tokens for the last bound group and can change the language
 * model through its ref parameter. The shared _wordIsCurrentlyBeingEdited flag marks a word still
 * being typed. Whitespace, line-break and inflection edits retokenize that word and clear the
 * flag, while backspace sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Snap.Core.Common;
using Snap.Core.LanguageModel;
using JetBrains.Annotations;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// The internal implementation of a message window
    /// </summary>
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        #region Private Members

        #region Actions
        /// <summary>
        /// Inflects the first token of the last bound word group with the given inflector. Any word
        /// still being edited is committed first. After a change it reapplies grammar to the last
        /// sentence and puts the caret at the end of the text, and it can speak the inflected word.
        /// </summary>
        private void InflectBoundTokens([NotNull] IInflector inflector, bool speakInflection)
        {
            this.DoPerformOperationAtTextCaret(false,
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    // Both flags are set inside the inner ModifyLastBoundWordTokens callback and
                    // read after it returns, so they must live in this outer closure.
                    var inflectionSucceeded = false;
                    var shouldUpdate = false;
                    // Committing the pending word before inflecting means the inflector sees final
                    // tokens. Setting shouldUpdate here makes the grammar update run even if the
                    // inflection then fails.
                    if (this._wordIsCurrentlyBeingEdited)
                    {
                        RetokenizeLastWord();
                        this._wordIsCurrentlyBeingEdited = false;
                        this._editingState = null;
                        shouldUpdate = true;
                    }
                    this.ModifyLastBoundWordTokens(
                        (IReadOnlyList<IWordToken> boundWordTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel languageModel, out bool resymbolate) =>
                        {
                            // Only the first token of the bound group is inflected. On success the
                            // whole group is replaced by a single token.
                            var token = boundWordTokens.First();
                            IWordToken inflectedToken = null;
                            // Only inflect when the token belongs to the inflector's language model
                            // or to the neutral language model.
                            if (ReferenceEquals(inflector.LanguageModel, languageModel) ||
                                languageModel is NeutralLanguageModel)
                            {
                                // A null result from TryInflect means the inflection failed.
                                inflectedToken = inflector.TryInflect(token, false);
                                inflectionSucceeded = (inflectedToken != null);
                                // The ref model is set to the inflector's model whenever the model
                                // check passes. A neutral-model token therefore comes back under
                                // the inflector's model.
                                languageModel = inflector.LanguageModel;
                            }
                            if (inflectionSucceeded)
                            {
                                resymbolate = false;
                                shouldUpdate = true;
                                // When TryInflect hands back the same instance, the original list
                                // is returned, so no whitespace or format copying is needed.
                                if (ReferenceEquals(inflectedToken, token))
                                {
                                    return boundWordTokens;
                                }
                                // Copying whitespace and format from the old token keeps the
                                // spacing and styling around the word after it is replaced.
                                inflectedToken.CopyWhitespace(new[] { token }).CopyFormat(token);
                                return new List<IWordToken> { inflectedToken };

                            }
                            // Resymbolation is turned off on both the success and the failure path
                            // of this callback.
                            resymbolate = false;
                            return null;
                        });

                    if (shouldUpdate)
                    {
                        // The dirty zone starts as the empty range 0..0 and is passed by ref. Its
                        // updated value is not used here.
                        var dirtyZone = new BritezaRange<int>(0, 0);
                        // The caret's new position is the code-point length of the whole text, and
                        // its overtype mode is kept.
                        this.ApplyGrammarUpdatesToLastSentence(ref dirtyZone);
                        // ensure caret is moved to end of message
                        this.Caret = TextCaret.Factory(
                            _sentences.Text.GetCodePointLength(),
                            this.Caret.Overtype);
                    }
                    // Speech covers the range of the last single word token, which is the
                    // inflected one.
                    if (inflectionSucceeded && speakInflection)
                    {
                        // speak the text that was inflected
                        this.SpeakTextAtRange(this.GetRangeInTextContentsForLastWordTokens(1), false, null);
                    }
                });
        }
        #endregion

        #region Private optional tokenize method
        /// <summary>
        /// Commits the word being typed and returns how many tokens it became. If the caret splits
        /// a word, the two halves are first joined. The count stays 0 unless the callback runs.
        /// </summary>
        private int RetokenizeLastWord()
        {
            int numTokens = 0;
            this.DoPerformOperationAtTextCaret(false,
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    // A Middle split means the caret is inside a word. Retokenizing then has to
                    // rebuild the whole word, not just the part before the caret.
                    if (context.SplitPosition == SplitPosition.Middle)
                    {
                        // Join the parts of the word on both sides of the caret.
                        firstTrailingTokenBehavior = TrailingTokenBehavior.Discard;
                        // Example: with the caret in "hel|lo", the last token "hel" and the first
                        // trailing token "lo" join into "hello". The trailing token is discarded
                        // because its text now lives in the joined token.
                        this.ModifyLastBoundWordTokens(
                            (IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate) =>
                            {
                                resymbolate = true;
                                var lastToken = lastTokens.First();
                                var joinedText = lastToken.Text + context.TrailingContextTokens.First().Text;
                                var joinedToken = model.FactoryWordToken(joinedText).CopyWhitespace(lastTokens).CopyFormat(lastToken);
                                return new List<IWordToken> { joinedToken };
                            });
                    }
                    else
                    {
                        // Outside a word, the trailing tokens are kept and appended after the
                        // retokenized word.
                        firstTrailingTokenBehavior = TrailingTokenBehavior.Append;
                    }
                    // This runs after the join so that a joined word is split again by the model.
                    numTokens = this.DoRetokenizeLastWord();
                    // The caret is moved to the text's end only when the word did not straddle the
                    // caret and it split into several tokens.
                    if (context.SplitPosition != SplitPosition.Middle && numTokens > 1)
                    {
                        this.Caret = TextCaret.Factory(
                            _sentences.Text.GetCodePointLength(),
                            this.Caret.Overtype);
                    }
                });
            return numTokens;
        }

        /// <summary>
        /// Re-splits the text of the first last-bound token with the model's tokenizer and returns
        /// the token count. Example: if WordTokenize yields three tokens, the first gets the old
        /// leading whitespace, the third gets the trailing whitespace, all three get the format,
        /// and the method returns 3.
        /// </summary>
        private int DoRetokenizeLastWord()
        {
            int numTokens = 0;
            ModifyLastBoundWordTokens(
                (IReadOnlyList<IWordToken> LastWordTokens, IEnumerable<IWordToken> PrecedingContextWordTokens, ref ILanguageModel model, out bool resymbolate) =>
                {
                    resymbolate = true;
                    var workingToken = LastWordTokens.First();
                    var tokens = model.WordTokenize(workingToken.Text).ToList();
                    numTokens = tokens.Count;
                    if (numTokens > 1)
                    {
                        // propogate trailing and leading spaces onto the word tokens
                        tokens.First().CopyWhitespace(workingToken, WhitespaceEdge.Leading);
                        tokens.Last().CopyWhitespace(workingToken, WhitespaceEdge.Trailing);
                        // propogate format
                        foreach (var token in tokens)
                        {
                            token.CopyFormat(workingToken);
                        }
                    }
                    // With exactly one token, null is returned instead of a new list. A count of
                    // zero returns the empty list.
                    return numTokens == 1 ? null : tokens;
                });
            return numTokens;
        }
        #endregion

        #region Text Editing
        /// <summary>
        /// Appends characterString to the first last-bound token and rebuilds it, e.g. "ca" plus
        /// "t" gives "cat" before transliteration. The caller supplies the token context.
        /// Transliteration uses the context's model, captured before the callback, while the new
        /// token is built by the callback's ref model.
        /// </summary>
        private void InsertTextAtCaret2([NotNull] string characterString, ITokenContext context)
        {
            var languageModel = context.LanguageModel;
            // This starts as the code-point count of the inserted string and is passed by ref to
            // TransliterateTextIfNecessary, which may change it.
            var numCharactersToSpeak = characterString.GetCodePointLength();
            this.ModifyLastBoundWordTokens(
                (IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate) =>
                {
                    resymbolate = true;
                    var lastToken = lastTokens.First();
                    var workingString = lastToken.Text + characterString;
                    workingString = TransliterateTextIfNecessary(languageModel, workingString, ref numCharactersToSpeak);
                    var wordToken = model.FactoryWordToken(workingString).CopyWhitespace(lastTokens).CopyFormat(lastToken);
                    return new List<IWordToken> { wordToken };
                });
        }

        /// <summary>
        /// Inserts count whitespace attachments at the caret. The whitespace at the last character
        /// is read before the operation starts, so it reflects the text before this edit.
        /// </summary>
        private void InsertWhitespaceAtCaret(int count, bool canSpeak)
        {
            var whitespaceAtCaret = this.GetWhitespaceAndLastTokensAtLastCharacterIndex();
            this.DoPerformOperationAtTextCaret(true,
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    // The editing flag is cleared even when whitespace already sits at the caret.
                    // The word is only retokenized, and possibly spoken, when there is none.
                    if (this._wordIsCurrentlyBeingEdited)
                    {
                        this._wordIsCurrentlyBeingEdited = false;
                        if (whitespaceAtCaret == null)
                        {
                            var numTokens = this.RetokenizeLastWord();
                            if (canSpeak)
                            {
                                // Speaking a just-completed sentence takes priority over speaking
                                // the inserted word.
                                if (this.AutomaticallySpeakSentences &&
                                    this.IsCompleteSentence(this.GetCurrentSentenceIndex(), this.GetActiveLanguageModel(), null))
                                {
                                    this.SpeakCurrentSentence(UtteranceType.SpeakSentenceAutomatically);
                                }
                                else if (this.SpeakOnInsertToMessageWindow)
                                {
                                    // The spoken range is the numTokens word tokens produced by
                                    // retokenizing. This is skipped when the caret was inside a
                                    // word.
                                    if (context.SplitPosition != SplitPosition.Middle)
                                    {
                                        this.SpeakTextAtRange(this.GetRangeInTextContentsForLastWordTokens(numTokens), false, null);
                                    }
                                }
                            }
                        }
                    }
                    if (context.SplitPosition == SplitPosition.Lead)
                    {
                        IWhitespace previous = whitespaceAtCaret?.Item1;
                        var firstTrailingToken = context.TrailingContextTokens.First();
                        // Each new whitespace is passed the one added before it, starting from the
                        // whitespace found at the caret or null. With count 3, this gives a chain
                        // of three in insertion order.
                        for (var index = 0; index < count; index++)
                        {
                            var whitespace = new Whitespace(WhitespaceEdge.Leading);
                            firstTrailingToken.AddAttachment(whitespace, previous);
                            previous = whitespace;
                        }
                    }
                    if (context.SplitPosition == SplitPosition.Trail)
                    {
                        IWhitespace previous = whitespaceAtCaret?.Item1;
                        // After the last token, attachments go on the final token of the last
                        // sentence rather than a context token.
                        var lastToken = this._sentences.Last().Last();
                        for (var index = 0; index < count; index++)
                        {
                            var whitespace = new Whitespace(WhitespaceEdge.Trailing);
                            lastToken.AddAttachment(whitespace, previous);
                            previous = whitespace;
                        }
                    }
                });
        }

        /// <summary>
        /// Inserts one line break at the caret, committing any word being typed without speaking
        /// it. The line break is passed the whitespace found at the caret, or null.
        /// </summary>
        private void InsertLineBreakAtCaret()
        {
            var whitespaceAtCaret = this.GetWhitespaceAndLastTokensAtLastCharacterIndex();
            this.DoPerformOperationAtTextCaret(true,
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    if (this._wordIsCurrentlyBeingEdited)
                    {
                        this._wordIsCurrentlyBeingEdited = false;
                        if (whitespaceAtCaret == null)
                        {
                            RetokenizeLastWord();
                        }
                    }
                    if (context.SplitPosition == SplitPosition.Lead ||
                        context.SplitPosition == SplitPosition.Middle)
                    {
                        // In the Lead and Middle cases the break becomes leading whitespace on the
                        // first token after the caret. In the Middle case that is the second half
                        // of the split word.
                        context.TrailingContextTokens.First()
                            .AddAttachment(new LineBreak(WhitespaceEdge.Leading), whitespaceAtCaret?.Item1);
                    }
                    if (context.SplitPosition == SplitPosition.Trail)
                    {
                        this._sentences.Last().Last()
                            .AddAttachment(new LineBreak(WhitespaceEdge.Trailing), whitespaceAtCaret?.Item1);
                    }
                });
        }

        /// <summary>
        /// Removes the whitespace at the caret if there is any, otherwise removes the character preceding the caret.
        /// </summary>
        private void BackspaceAtCaret()
        {
            // The whitespace at the caret is captured before the operation runs, so the check
            // below sees the state from before this edit.
            var leadingWhitespace = this.GetWhitespaceAndLastTokensAtLastCharacterIndex();
            this.DoPerformOperationAtTextCaret(true,
                (ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior) =>
                {
                    // With a selection, this callback removes nothing. Only a Middle split sets
                    // Attach before returning.
                    var existing = this.Caret;
                    if (existing.Selection)
                    {
                        if (context.SplitPosition == SplitPosition.Middle)
                        {
                            firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                        }
                        return;
                    }
                    // Whitespace at the caret is deleted instead of a character, and the word is
                    // treated as being edited again.
                    if (leadingWhitespace != null)
                    {
                        leadingWhitespace.Item2.RemoveAttachment(leadingWhitespace.Item1);
                        this._wordIsCurrentlyBeingEdited = true;
                        return;
                    }
                    // With no sentences there is nothing to delete, and the editing flag is left
                    // unchanged.
                    if (this._sentences.Count == 0)
                    {
                        return;
                    }
                    // The flag is set before the split cases. The Middle and Trail branches clear
                    // it again if the whole token is removed.
                    this._wordIsCurrentlyBeingEdited = true;
                    // modelSpace is true when the model separates unbound tokens with a single
                    // space. If the tokens around the caret are bound, or the model does not use
                    // spaces, a character is trimmed from the last token. Otherwise the callback
                    // sets Attach instead.
                    if (context.SplitPosition == SplitPosition.Lead)
                    {
                        var modelSpace = context.LanguageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal);
                        if (context.LanguageModel.AreBound(context.LeadingContextTokens.LastOrDefault(), context.TrailingContextTokens.First()) ||
                             !modelSpace)
                        {
                            bool lastTokenWasRemoved;
                            ConfigureLastTokenForRemove(out lastTokenWasRemoved);
                            if (lastTokenWasRemoved)
                            {
                                // Apply the current whitespace to the new separator and new token.
                                context.TrailingContextTokens.First()
                                    .CopyWhitespace(context.LeadingContextTokens.LastOrDefault(), WhitespaceEdge.Leading);
                                // After a removal, the new last token is whatever now ends the
                                // last sentence, or null when there are no sentences.
                                var newLastToken = this._sentences.Count > 0 ? this._sentences.LastOrDefault().LastOrDefault() : null;
                                if (newLastToken != null && modelSpace)
                                {
                                    var boundToLeading = context.LanguageModel.AreBound(newLastToken, context.LeadingContextTokens.LastOrDefault());
                                    var boundToTrailing = context.LanguageModel.AreBound(newLastToken, context.TrailingContextTokens.First());
                                    // When the new last token is bound to the trailing token but
                                    // not to the removed one, the trailing token receives a
                                    // leading whitespace.
                                    if (!boundToLeading && boundToTrailing)
                                    {
                                        context.TrailingContextTokens.First()
                                            .AddAttachment(new Whitespace(WhitespaceEdge.Leading), null);
                                    }
                                }
                            }
                        }
                        else
                        {
                            firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                        }
                    }
                    else if (context.SplitPosition == SplitPosition.Middle)
                    {
                        // Attach is the default here, since the caret splits a word. If trimming
                        // empties the token, the code switches to Append, ends the edit, marks the
                        // editing state committable and gives the trailing token the removed
                        // token's leading whitespace. _editingState must be non-null on that path.
                        firstTrailingTokenBehavior = TrailingTokenBehavior.Attach;
                        bool lastTokenWasRemoved;
                        ConfigureLastTokenForRemove(out lastTokenWasRemoved);
                        if (lastTokenWasRemoved)
                        {
                            firstTrailingTokenBehavior = TrailingTokenBehavior.Append;
                            this._wordIsCurrentlyBeingEdited = false;
                            this._editingState.CanCommit = true;
                            context.TrailingContextTokens.First()
                                .CopyWhitespace(context.LeadingContextTokens.Last(), WhitespaceEdge.Leading);
                        }
                    }
                    else if (context.SplitPosition == SplitPosition.Trail)
                    {
                        // This branch trims the last character. If the whole token goes, the code
                        // ends the edit and re-applies the removed token's leading whitespace as
                        // trailing whitespace on the new last token.
                        bool lastTokenWasRemoved;
                        ConfigureLastTokenForRemove(out lastTokenWasRemoved);
                        if (lastTokenWasRemoved)
                        {
                            this._wordIsCurrentlyBeingEdited = false;
                            this._editingState.CanCommit = true;
                            // The binding is computed between the new last token, which may be
                            // null, and the removed token. Its flags decide whether grammar is
                            // reapplied.
                            var areBoundPriorToRemoval = context.LanguageModel.AreBound(
                                this._sentences.LastOrDefault()?.LastOrDefault(),
                                context.LeadingContextTokens.Last(),
                                out var binding);

                            if (!binding.HasFlag(TokenBinding.Trailing))
                            {
                                var dirtyZone = new BritezaRange<int>(0, 0);
                                this.ApplyGrammarUpdatesToLastSentence(ref dirtyZone);
                            }
                            var lastToken = this._sentences.LastOrDefault()?.LastOrDefault();
                            if (lastToken != null)
                            {
                                // We need to preserve the whitespace of any prior token (or, e.g., line breaks)
                                // when we attach the new capstone token.
                                var leading = context.LeadingContextTokens.Last().GetWhitespace(WhitespaceEdge.Leading);
                                // Example: a removed token with two leading Whitespace and one
                                // LineBreak, unbound in a space model, leaves the new last token
                                // with two trailing Whitespace, one LineBreak, then one more
                                // Whitespace.
                                foreach (var attachment in leading.OfType<Whitespace>())
                                {
                                    lastToken.AddAttachment(new Whitespace(WhitespaceEdge.Trailing), null);
                                }
                                foreach (var attachment in leading.OfType<LineBreak>())
                                {
                                    lastToken.AddAttachment(new LineBreak(WhitespaceEdge.Trailing), null);
                                }
                                if (!areBoundPriorToRemoval && context.LanguageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal))
                                {
                                    lastToken.AddAttachment(new Whitespace(WhitespaceEdge.Trailing), null);
                                }
                            }
                        }
                    }
                });

            // Drops the last character of the first last-bound token, e.g. "cat" becomes "ca". A
            // one-character token such as "a" becomes empty and is removed, which is reported
            // through the out parameter. A local variable carries the result because C# lambdas
            // cannot assign an enclosing out parameter.
            void ConfigureLastTokenForRemove(out bool lastTokenWasRemoved)
            {
                bool localLastTokenWasRemoved = false;
                ModifyLastBoundWordTokens(
                    (IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate) =>
                    {
                        resymbolate = true;
                        var workingToken = lastTokens.First();
                        var tokenText = workingToken.Text.GetCharacters().ExceptLast().Combine("");
                        if (String.IsNullOrEmpty(tokenText))
                        {
                            localLastTokenWasRemoved = true;
                            // Remove the token entirely.
                            return new List<IWordToken>();
                        }
                        // The shortened text is rebuilt as a new token by the callback's model,
                        // keeping the old whitespace and format.
                        var newToken = model.FactoryWordToken(tokenText).CopyWhitespace(lastTokens).CopyFormat(workingToken);
                        return new List<IWordToken> { newToken };
                    });
                lastTokenWasRemoved = localLastTokenWasRemoved;
            }
        }
        #endregion

        #endregion
    }
}
