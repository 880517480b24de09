/*
 * Routes keyboard input for the message window. OnKeyDown passes each key and modifier set through
 * a fixed chain of handlers (formatting, control state, insertion, caret, history, command) and
 * stops at the first one that returns true. OnCharacterReceived sends printable characters to
 * InsertCharacters using the language model at the caret. Space, Tab and Enter attach Autospace or
 * LineBreak whitespace to word tokens through PerformOperationAtTextCaret, between
 * CaptureEditingState and CommitEditingState. Caret motion maps a character index to a
 * TokenPosition (sentence, token, split), steps to the adjacent word or sentence, and converts the
 * result back to a message-wide range to rebuild Caret; all of this works on the shared
 * _sentences, _symbolTokens, Caret and edit flags.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;
using Snap.Core.Services;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.DataModel.Impl
{
    public sealed partial class MessageWindow : IMessageWindow
    {
        #region Inserting characters
        /// <summary>
        /// Adds count Autospace attachments to a single word token. That token is the one owning
        /// the whitespace under the caret, or the last word of the last sentence when the caret is
        /// at the end or not inside whitespace. With no sentences, or count zero or negative, it
        /// returns before touching any state.
        /// </summary>
        private void InsertSpace(bool canSpeak, int count)
        {
            if (_sentences.Count == 0)
            {
                return;
            }
            if (count <= 0)
            {
                return;
            }
            // The flag is reset before the operation runs, so it stays cleared even when the
            // lambda below exits early for an out-of-range caret.
            _clearOnNextInsert = false;
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret = null;
            // The whitespace under the caret is resolved before PerformOperationAtTextCaret runs.
            // The returned tuple holds the whitespace plus a sentence index and token index, and
            // those indices pick the owning word token out of _sentences.
            if (TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex, out var whitespacePosition))
            {
                whitespaceAtCaret = new Tuple<IWhitespace, IWordToken>(whitespacePosition.Item1, _sentences[whitespacePosition.Item2][whitespacePosition.Item3]);
            }

            // Of the values the helper passes to the lambda, only isCaretAtEnd is read here; the
            // caret indices come from Caret directly.
            PerformOperationAtTextCaret(
                computeText: true,
                updateCaret: false,
                operation: (isCaretAtEnd, caretIndex, destinationIndex, text) =>
                {
                    // The valid range is 0 through the code point length inclusive, because an
                    // index equal to the length means the caret sits after the last character. For
                    // example, with text of length 12, index 12 is accepted and index 13 aborts
                    // without inserting.
                    var insertIsOutOfBounds = Caret.EffectiveIndex < 0
                                           || Caret.EffectiveIndex > Text.GetCodePointLength();
                    if (insertIsOutOfBounds)
                    {
                        return;
                    }

                    // Example: with the caret at the end of "hi there", the space goes on "there",
                    // the last word. With the caret inside the whitespace after "hi", it goes on
                    // "hi", the word that owns that whitespace.
                    var word = isCaretAtEnd || whitespaceAtCaret == null
                        ? _sentences.Last().Last()
                        : whitespaceAtCaret.Item2;
                    // Tab calls this with count 4, so it produces four separate Autospace
                    // attachments on the same word rather than one wider whitespace item.
                    for (var i = 0; i < count; i++)
                    {
                        word.AddAttachment(new Autospace(), null);
                    }
                });
        }
        /// <summary>
        /// Uses the same target-word rule as InsertSpace, but attaches one LineBreak and has no
        /// caret bounds check inside the operation. It returns at once when there are no sentences.
        /// </summary>
        private void InsertLineBreak()
        {
            if (_sentences.Count == 0)
            {
                return;
            }
            _clearOnNextInsert = false;
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret = null;
            if (TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex, out var whitespacePosition))
            {
                whitespaceAtCaret = new Tuple<IWhitespace, IWordToken>(whitespacePosition.Item1, _sentences[whitespacePosition.Item2][whitespacePosition.Item3]);
            }
            PerformOperationAtTextCaret(
                computeText: true,
                updateCaret: false,
                operation: (isCaretAtEnd, caretIndex, destinationIndex, text) =>
                {
                    var whitespace = new LineBreak();
                    var word = isCaretAtEnd || whitespaceAtCaret == null
                        ? _sentences.Last().Last()
                        : whitespaceAtCaret.Item2;
                    word.AddAttachment(whitespace, null);
                });
        }
        /// <summary>
        /// Fast path: while a word is being edited and the last sentence has a non-neutral language
        /// model, that model is reused and context is left as the caller passed it. In every other
        /// case, including an empty message, PrepareToInsert decides both ref values.
        /// </summary>
        private void PrepareToInsertCharacter(
                ref ITokenContext context,
                ref ILanguageModel languageModel)
        {
            if (_wordIsCurrentlyBeingEdited
             && _sentences.Count > 0
             && _sentences[_sentences.Count - 1].LanguageModel is var activeLanguageModel
             && activeLanguageModel is not NeutralLanguageModel)
            {
                languageModel = activeLanguageModel;
                return;
            }
            PrepareToInsert(ref context, ref languageModel);
        }
        #endregion
        #region Formatting
        /// <summary>
        /// Runs inside PerformStatefulOperation. The lambda returns true when attributes were
        /// applied and false when nothing qualified. It does nothing when the message has no
        /// sentences.
        /// </summary>
        private void ToggleFormat(TextAttribute attributes)
        {
            if (_sentences.Count == 0)
            {
                return;
            }
            PerformStatefulOperation(() => {
                // The ordered indices give the selection as start and end regardless of drag
                // direction. For example, indices 3 and 7 become a range at 3 with length 4.
                var (startingIndex, inclusiveEndingIndex) = Caret.GetOrderedIndices();
                var tokenTextRange = new BritezaRange<int>(startingIndex, inclusiveEndingIndex - startingIndex);

                // A non-empty selection is formatted across the whole message range, even when it
                // spans several sentences.
                if (tokenTextRange.Length > 0)
                {
                    _sentences.SetAttributesForTextRange(tokenTextRange, attributes);
                }
                else if (TryGetTokenPositionForCharacterIndex(startingIndex, out var tokenPosition))
                {
                    // With an empty selection, formatting applies to the whole token containing
                    // the caret, but only when the caret is strictly inside it. A caret at split 0
                    // or at split equal to the token length sits on a boundary, and false is
                    // returned.
                    var sentence = _sentences[tokenPosition.SentenceIndex];
                    // This range is relative to the sentence, which matches the sentence-level
                    // SetAttributesForTextRange call below.
                    var rangeInSentence = sentence.GetRangeInTextForTokenAtIndex(tokenPosition.TokenIndex);
                    if (tokenPosition.SplitIndex == 0 || tokenPosition.SplitIndex == rangeInSentence.Length)
                    {
                        return false;
                    }

                    sentence.SetAttributesForTextRange(rangeInSentence, attributes);
                }

                return true;
            });
        }
        #endregion
        #region Event handlers
        #region Synchronous
        private bool HandleFormatKey(KeyCode key, KeyModifier modifiers)
        {
            if (modifiers != KeyModifier.Control)
            {
                return false;
            }

            TextAttribute? attributeForModifier = null;
            switch (key)
            {
                case KeyCode.B:
                    attributeForModifier = TextAttribute.Bold;
                    break;

                case KeyCode.I:
                    attributeForModifier = TextAttribute.Italic;
                    break;

                case KeyCode.U:
                    attributeForModifier = TextAttribute.Underline;
                    break;
            }
            if (!attributeForModifier.HasValue)
            {
                return false;
            }
            ToggleFormat(attributeForModifier.Value);
            // Tokens are refreshed after every formatting toggle, even when ToggleFormat found
            // nothing to change.
            OnUpdateTokens();
            return true;
        }
        /// <summary>
        /// Each case matches a key and modifier pair exactly. For example, Shift pressed with
        /// another modifier held is not treated as a Shift toggle.
        /// </summary>
        private bool HandleControlStateKey(KeyCode key, KeyModifier modifiers)
        {
            switch (key, modifiers)
            {
                case (KeyCode.Shift, KeyModifier.None):
                    ToggleControlState(KeyboardControlState.Shift);
                    return true;

                case (KeyCode.Number1, KeyModifier.Control):
                    ToggleControlState(KeyboardControlState.Modifier1);
                    return true;

                case (KeyCode.Number2, KeyModifier.Control):
                    ToggleControlState(KeyboardControlState.Modifier2);
                    return true;

                case (KeyCode.CapsLock, KeyModifier.None):
                    ToggleCapsLock();
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Only unmodified keys are handled here, so Control+Enter falls through to
        /// HandleCommandKey and Control+Backspace is not handled by this method.
        /// </summary>
        private bool HandleInsertKey(KeyCode key, KeyModifier modifiers)
        {
            if (modifiers != default)
            {
                return false;
            }
            if (key is not (KeyCode.Backspace or KeyCode.Space or KeyCode.Enter or KeyCode.Delete or KeyCode.Tab))
            {
                return false;
            }
            // Each insert key is wrapped in a capture and commit of editing state, so Backspace,
            // Delete, Space, Tab and Enter each form one editing step. Control state is cleared
            // afterwards without the flag set.
            CaptureEditingState();
            switch (key)
            {
                case KeyCode.Backspace:
                    InsertBackspace();
                    break;

                case KeyCode.Delete:
                    InsertDelete();
                    break;

                case KeyCode.Space:
                    InsertSpace(true, 1);
                    break;

                case KeyCode.Tab:
                    InsertSpace(true, 4);
                    break;

                case KeyCode.Enter:
                    InsertLineBreak();
                    break;
            }
            CommitEditingState();
            ClearControlState(false);
            return true;
        }
        /// <summary>
        /// The first switch only checks that the key has an allowed modifier combination; the
        /// actions run afterwards. Left and Right are only handled with Control held, and Home and
        /// End need Control as well. Plain arrows and Home/End therefore return false here.
        /// </summary>
        private bool HandleCaretKey(KeyCode key, KeyModifier modifiers)
        {
            switch (key)
            {
                case KeyCode.Escape:
                    if (modifiers != default)
                    {
                        return false;
                    }
                    break;
                case KeyCode.Home:
                    if (modifiers is not (KeyModifier.Control or (KeyModifier.Shift | KeyModifier.Control)))
                    {
                        return false;
                    }
                    break;

                case KeyCode.End:
                    if (modifiers is not (KeyModifier.Control or (KeyModifier.Shift | KeyModifier.Control)))
                    {
                        return false;
                    }
                    break;

                case KeyCode.A:
                    if (modifiers != KeyModifier.Control)
                    {
                        return false;
                    }
                    break;

                case KeyCode.Insert:
                    if (modifiers != default)
                    {
                        return false;
                    }
                    break;

                case KeyCode.Left:
                    if (modifiers is not (KeyModifier.Control or (KeyModifier.Shift | KeyModifier.Control) or (KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu)))
                    {
                        return false;
                    }
                    break;

                case KeyCode.Right:
                    if (modifiers is not (KeyModifier.Control or (KeyModifier.Shift | KeyModifier.Control) or (KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu)))
                    {
                        return false;
                    }
                    break;

                case KeyCode.F4:
                    if (modifiers is not (KeyModifier.Control or (KeyModifier.Shift | KeyModifier.Control) or (KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu)))
                    {
                        return false;
                    }
                    break;

                case KeyCode.F5:
                    if (modifiers is not (KeyModifier.Control or (KeyModifier.Shift | KeyModifier.Control) or (KeyModifier.Shift | KeyModifier.Control | KeyModifier.Menu)))
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            // A word still being typed is retokenized and committed before the caret moves, so the
            // motion below sees the final token layout instead of a half-edited word.
            if (_wordIsCurrentlyBeingEdited)
            {
                _wordIsCurrentlyBeingEdited = false;
                RetokenizeLastWord();
                ClearControlState(false);
                CommitEditingState();
            }
            // Shift turns a motion into a selection. Menu is passed as the move argument, which
            // turns word and sentence motion into selecting the whole adjacent token or sentence.
            var hasShift = modifiers.HasFlag(KeyModifier.Shift);
            var hasMenu = modifiers.HasFlag(KeyModifier.Menu);
            if (key == KeyCode.Insert)
            {
                Caret = TextCaret.WithOvertype(Caret, !Caret.Overtype);
            }
            if (key == KeyCode.Home)
            {
                if (hasShift)
                {
                    // Shift+Control+Home keeps the current location as the anchor and uses a
                    // negative length to reach index 0. For example, a location of 10 gives
                    // Factory(10, -10).
                    Caret = TextCaret.Factory(Caret.Position.Location, -Caret.Position.Location, Caret.Overtype);
                }
                else
                {
                    Caret = TextCaret.Factory(0, Caret.Overtype);
                }
            }
            if (key == KeyCode.End)
            {
                if (hasShift)
                {
                    // Shift+Control+End selects from the end of the current selection to the end
                    // of the text, dropping the original start. For example, a selection of 2..5
                    // in 20 code points becomes Factory(5, 15).
                    var (_, endingIndex) = Caret.GetOrderedIndices();
                    Caret = TextCaret.Factory(endingIndex, _sentences.Text.GetCodePointLength() - endingIndex, Caret.Overtype);
                }
                else
                {
                    Caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), Caret.Overtype);
                }
            }
            if (key == KeyCode.A)
            {
                // Control+A selects from 0 across the full code point length of the message text.
                Caret = TextCaret.Factory(0, _sentences.Text.GetCodePointLength(), Caret.Overtype);
            }

            if (key == KeyCode.Escape)
            {
                // Escape collapses any selection to its stored location and keeps the overtype
                // mode.
                Caret = TextCaret.Factory(Caret.Position.Location, Caret.Overtype);
            }
            if (key == KeyCode.Left)
            {
                AdvanceCaretToPreviousWord(hasShift, hasMenu);
            }
            if (key == KeyCode.Right)
            {
                AdvanceCaretToNextWord(hasShift, hasMenu);
            }
            if (key == KeyCode.F4)
            {
                AdvanceCaretToPreviousSentence(hasShift, hasMenu);
            }
            if (key == KeyCode.F5)
            {
                AdvanceCaretToNextSentence(hasShift, hasMenu);
            }
            return true;
        }
        /// <summary>
        /// Control+Y and Control+Shift+Z both redo, and Control+Z undoes. These keys never reach
        /// this handler through the caret or format handlers, because those do not match Y or Z.
        /// </summary>
        private bool HandleHistoryKey(KeyCode key, KeyModifier modifiers)
        {
            switch (key, modifiers)
            {
                case (KeyCode.Y, KeyModifier.Control):
                case (KeyCode.Z, KeyModifier.Shift | KeyModifier.Control):
                    Redo();
                    return true;

                case (KeyCode.Z, KeyModifier.Control):
                    Undo();
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Control+Enter speaks the message. Plain Enter never gets here, because HandleInsertKey
        /// already consumed it as a line break.
        /// </summary>
        private bool HandleCommandKey(KeyCode key, KeyModifier modifiers)
        {
            switch (key, modifiers)
            {
                case (KeyCode.Enter, KeyModifier.Control):
                    Speak();
                    return true;
            }
            return false;
        }
        #endregion /Synchronous
        #region Asynchronous
        #region I/O
        /// <summary>
        /// Whitespace-only characters are dropped here, so Space, Tab and Enter only take effect
        /// through OnKeyDown. Characters are spoken only when speak-on-insert is on for the window
        /// and the user's SpeakCharacters setting is also enabled.
        /// </summary>
        private void OnCharacterReceived(object sender, ICharacterEvent args)
        {
            if (!args.Printable || string.IsNullOrWhiteSpace(args.Character))
            {
                return;
            }
            var speakOnInsertToMessageWindow = SpeakOnInsertToMessageWindow;
            var speakCharacters = speakOnInsertToMessageWindow && _ownerPageSet.User.Settings.SpeakCharacters;
            var activeLanguageModel = GetActiveLanguageModel();
            InsertCharacters(args.Character.AsEnumerable(), activeLanguageModel, speakOnInsertToMessageWindow, speakCharacters, null);
        }
        /// <summary>
        /// Handler order decides precedence: the first handler that returns true ends processing.
        /// For example, Control+B is consumed by formatting before any other handler sees it. Keys
        /// no handler accepts are ignored.
        /// </summary>
        private void OnKeyDown(object sender, IKeyEvent args)
        {
            var key = args.Key;
            var modifiers = args.Modifiers;

            if (HandleFormatKey(key, modifiers))
            {
                return;
            }
            if (HandleControlStateKey(key, modifiers))
            {
                return;
            }
            if (HandleInsertKey(key, modifiers))
            {
                return;
            }
            if (HandleCaretKey(key, modifiers))
            {
                return;
            }
            if (HandleHistoryKey(key, modifiers))
            {
                return;
            }
            if (HandleCommandKey(key, modifiers))
            {
                return;
            }
        }
        #endregion /I/O
        #endregion /Asynchronous
        #endregion /Event handlers
        #region Caret motion
        /// <summary>
        /// select comes from Shift and move from Menu. Without move, the caret goes to the start of
        /// the current word when it sits inside that word, or else to the start of the previous
        /// word. For example, with a word spanning 4..9 and the caret at 7, it lands on 4; from 4
        /// it goes to the previous word.
        /// </summary>
        private void AdvanceCaretToPreviousWord(bool select, bool move)
        {
            // Scenario: move && !select. This is a jump. Use non-move behavior.
            if (move && !select)
            {
                move = false;
            }
            // Scenario: move && select. This is a resize. Move the caret to the *end* of the closest word token
            //           to the left of the *start* of the original selection.
            if (move)
            {
                // Resize mode replaces the caret with the full range of the word found to the left
                // of the selection's start, rather than extending the existing selection.
                var (startingIndex, _) = Caret.GetOrderedIndices();

                if (TryComputeAdjacentWordTokenPositionForCharacterIndex(startingIndex, false, false, out var tokenPosition))
                {
                    var tokenRange = GetRangeForTokenPosition(tokenPosition);
                    Caret = TextCaret.Factory(tokenRange.Location, tokenRange.Length, Caret.Overtype);
                }
            }
            // Scenario: !move. If !select, then start with a new caret at the *start*, else scale caret to *effective* index.
            //           Move it to the start of the closest word token to the left of the current index.
            else
            {
                var characterIndex = Caret.EffectiveIndex;

                if (TryComputeAdjacentWordTokenPositionForCharacterIndex(characterIndex, false, false, out var tokenPosition))
                {
                    var tokenRange = GetRangeForTokenPosition(tokenPosition);

                    // We move to the *start* of the token range.
                    var nextIndex = tokenRange.Location;

                    if (select)
                    {
                        // Grow takes a signed delta from the effective index. For example, an
                        // effective index of 7 and a target of 4 gives Grow(-3), extending the
                        // selection leftwards.
                        Caret = TextCaret.Grow(Caret, nextIndex - characterIndex);
                    }
                    else
                    {
                        Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
                    }
                }
                else if (!select)
                {
                    Caret = TextCaret.Factory(0, Caret.Overtype);
                }
            }
        }
        /// <summary>
        /// Mirrors AdvanceCaretToPreviousWord going forward. The non-move path first tries a forced
        /// step to the next token, then falls back to the end of the last token, and finally to the
        /// end of the text.
        /// </summary>
        private void AdvanceCaretToNextWord(bool select, bool move)
        {
            // Scenario: move && !select. This is a jump. Use non-move behavior.
            if (move && !select)
            {
                move = false;
            }
            // Scenario: move && select. This is a resize. Move the caret to the *end* of the closest word token
            //           to the right of the *end* of the original selection.
            if (move)
            {
                var (_, endingIndex) = Caret.GetOrderedIndices();

                if (TryComputeAdjacentWordTokenPositionForCharacterIndex(endingIndex, true, false, out var tokenPosition))
                {
                    var tokenRange = GetRangeForTokenPosition(tokenPosition);
                    Caret = TextCaret.Factory(tokenRange.Location, tokenRange.Length, Caret.Overtype);
                }
            }
            // Scenario: !move. Start with a new caret at the effective index. Move it to the end of the token in the *current*
            //                  word that contains it, if possible, else move it to the end of the next based on !select.
            else
            {
                var characterIndex = Caret.EffectiveIndex;

                // First, see if we're in the middle of a token or at the end of token. In either case, we want
                // to move to the end of the token.
                if (TryComputeAdjacentWordTokenPositionForCharacterIndex(characterIndex, true, true, out var currentTokenPosition))
                {
                    var currentTokenRange = GetRangeForTokenPosition(currentTokenPosition);
                    var nextIndex = currentTokenRange.Location;
                    if (select)
                    {
                        Caret = TextCaret.Grow(Caret, nextIndex - characterIndex);
                    }
                    else
                    {
                        Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
                    }
                }
                // If at end of sentence, move to end of word token in the next
                else if (TryComputeAdjacentWordTokenPositionForCharacterIndex(characterIndex, true, false, out var nextTokenPosition))
                {
                    var nextTokenRange = GetRangeForTokenPosition(nextTokenPosition);
                    var nextIndex = nextTokenRange.Location + nextTokenRange.Length;
                    if (select)
                    {
                        Caret = TextCaret.Grow(Caret, nextIndex - characterIndex);
                    }
                    else
                    {
                        Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
                    }
                }
                // Otherwise, just move to the end
                else if (!select)
                {
                    Caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), Caret.Overtype);
                }
            }
        }
        /// <summary>
        /// Works like word motion at sentence scale. Inside a sentence the caret moves to the
        /// sentence's effective start, which excludes leading whitespace; from that start it moves
        /// to the previous sentence's start.
        /// </summary>
        private void AdvanceCaretToPreviousSentence(bool select, bool move)
        {
            // Scenario: move && !select. This is a jump. Use non-move behavior.
            if (move && !select)
            {
                move = false;
            }
            // Scenario: move && select. This is a resize. Move the caret to the *end* of the closest sentence to
            //           the left of the *start* of the original selection.
            if (move)
            {
                var (startingIndex, _) = Caret.GetOrderedIndices();

                if (TryComputeAdjacentSentenceTokenPositionForCharacterIndex(startingIndex, false, false, out var tokenPosition))
                {
                    // In resize mode the caret becomes the whole effective range of the sentence
                    // found, replacing the previous selection.
                    var sentenceRange = GetEffectiveRangeForSentenceIndex(tokenPosition.SentenceIndex);
                    Caret = TextCaret.Factory(sentenceRange.Location, sentenceRange.Length, Caret.Overtype);
                }
            }
            // Scenario: !move. If !select, then start with a new caret at the *start*, else scale caret to *effective* index.
            //                  Move it to the start of the closest sentence to the left of the current index.
            else
            {
                var characterIndex = Caret.EffectiveIndex;

                if (TryComputeAdjacentSentenceTokenPositionForCharacterIndex(characterIndex, false, false, out var tokenPosition))
                {
                    var sentenceRange = GetEffectiveRangeForSentenceIndex(tokenPosition.SentenceIndex);
                    // We move to the *start* of the token range.
                    var nextIndex = sentenceRange.Location;

                    if (select)
                    {
                        Caret = TextCaret.Grow(Caret, nextIndex - characterIndex);
                    }
                    else
                    {
                        Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
                    }
                }
                else if (!select)
                {
                    Caret = TextCaret.Factory(0, Caret.Overtype);
                }
            }
        }
        /// <summary>
        /// The non-move path first tries a forced step to the start of the next sentence. In the
        /// last sentence it falls back to the end of that sentence's effective range, and finally
        /// to the end of the text when not selecting.
        /// </summary>
        private void AdvanceCaretToNextSentence(bool select, bool move)
        {
            // Scenario: move && !select. This is a jump. Use non-move behavior.
            if (move && !select)
            {
                move = false;
            }
            // Scenario: move && select. This is a resize. Move the caret to the *end* of the closest sentence to
            //           the right of the *end* of the original selection.
            if (move)
            {
                var (_, endingIndex) = Caret.GetOrderedIndices();

                if (TryComputeAdjacentSentenceTokenPositionForCharacterIndex(endingIndex, true, false, out var tokenPosition))
                {
                    var sentenceRange = GetEffectiveRangeForSentenceIndex(tokenPosition.SentenceIndex);
                    Caret = TextCaret.Factory(sentenceRange.Location, sentenceRange.Length, Caret.Overtype);
                }
            }
            // Scenario: !move. Start with a new caret at the effective index. Move it to the end of the sentence in the
            //                  *current* sentence that contains it, if possible, else move it to the end of the next based
            //                  on !select.
            else
            {
                var characterIndex = Caret.EffectiveIndex;

                // First, see if we're in the middle of a token or at the end of token. In either case, we want
                // to move to the end of the token.
                if (TryComputeAdjacentSentenceTokenPositionForCharacterIndex(characterIndex, true, true, out var currentTokenPosition))
                {
                    // Here the position found is the following sentence, so the caret goes to its
                    // effective start rather than to the end of the current sentence.
                    var currentSentenceRange = GetEffectiveRangeForSentenceIndex(currentTokenPosition.SentenceIndex);
                    var nextIndex = currentSentenceRange.Location;

                    if (select)
                    {
                        Caret = TextCaret.Grow(Caret, nextIndex - characterIndex);
                    }
                    else
                    {
                        Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
                    }
                }
                // If at end of sentence, move to end of last sentence
                else if (TryComputeAdjacentSentenceTokenPositionForCharacterIndex(characterIndex, true, false, out var nextTokenPosition))
                {
                    var nextSentenceRange = GetEffectiveRangeForSentenceIndex(nextTokenPosition.SentenceIndex);
                    // Reached in the last sentence: the unforced lookup keeps it while the caret
                    // is before its effective end. For example, an effective range at 30 with
                    // length 12 puts the caret at 42.
                    var nextIndex = nextSentenceRange.Location + nextSentenceRange.Length;

                    if (select)
                    {
                        Caret = TextCaret.Grow(Caret, nextIndex - characterIndex);
                    }
                    else
                    {
                        Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
                    }
                }
                // Otherwise, just move to the end
                else if (!select)
                {
                    Caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), Caret.Overtype);
                }
            }
        }
        /// <summary>
        /// SplitIndex is the caret's offset inside the token. Without force, the current token is
        /// returned while there is text left in the requested direction. Otherwise it steps one
        /// token forward or back with split 0, crossing sentence boundaries, and fails at the first
        /// or last token of the message. A backward step into an earlier sentence targets that
        /// sentence's last token.
        /// </summary>
        private bool TryComputeAdjacentWordTokenPositionForCharacterIndex(int characterIndex, bool forward, bool force, out TokenPosition position)
        {
            var backward = !forward;
            position = TokenPosition.None;

            if (!TryGetTokenPositionForCharacterIndex(characterIndex, out var tokenPosition))
            {
                return false;
            }

            var tokenRange = _sentences[tokenPosition.SentenceIndex].GetRangeInTextForTokenAtIndex(tokenPosition.TokenIndex);
            // Forward, a split below the token length leaves text to the right within the token.
            // Backward, a split above 0 leaves text to the left. For example, a split of 5 in a
            // token of length 5 sends a forward search to the next token.
            var useCurrentPosition = (forward && tokenPosition.SplitIndex < tokenRange.Length)
                                  || (backward && tokenPosition.SplitIndex > 0);
            // If we're not forcing a retokenization, and the current token position is split, we're done.
            if (!force && useCurrentPosition)
            {
                position = tokenPosition;
            }
            else if (forward)
            {
                if (tokenPosition.TokenIndex < _sentences[tokenPosition.SentenceIndex].Count - 1)
                {
                    position = TokenPosition.Factory(tokenPosition.SentenceIndex, tokenPosition.TokenIndex + 1, 0);
                }
                else if (tokenPosition.SentenceIndex < _sentences.Count - 1)
                {
                    position = TokenPosition.Factory(tokenPosition.SentenceIndex + 1, 0, 0);
                }
                // Failure
                else return false;
            }
            else
            {
                if (tokenPosition.TokenIndex > 0)
                {
                    position = TokenPosition.Factory(tokenPosition.SentenceIndex, tokenPosition.TokenIndex - 1, 0);
                }
                else if (tokenPosition.SentenceIndex > 0)
                {
                    position = TokenPosition.Factory(tokenPosition.SentenceIndex - 1, _sentences[tokenPosition.SentenceIndex - 1].Count - 1, 0);
                }
                // Failure
                else return false;
            }
            return true;
        }
        /// <summary>
        /// The sentence-level counterpart compares the caret with the sentence's effective range in
        /// message coordinates. When staying in the current sentence, it returns an edge position:
        /// the last token at full split when going forward, or token 0 at split 0 when going back.
        /// Callers here only read SentenceIndex from the result.
        /// </summary>
        private bool TryComputeAdjacentSentenceTokenPositionForCharacterIndex(int characterIndex, bool forward, bool force, out TokenPosition position)
        {
            var backward = !forward;
            position = TokenPosition.None;

            if (!TryGetTokenPositionForCharacterIndex(characterIndex, out var tokenPosition))
            {
                return false;
            }

            var sentenceRange = GetEffectiveRangeForSentenceIndex(tokenPosition.SentenceIndex);
            // The current sentence is kept when the caret is strictly before its effective end
            // going forward, or strictly after its effective start going back.
            var useCurrentPosition = (forward && characterIndex < (sentenceRange.Location + sentenceRange.Length))
                                  || (backward && characterIndex > sentenceRange.Location);
            // If we're not forcing a retokenization, and the current sentence position is on the edge, we're done.
            if (!force && useCurrentPosition)
            {
                var sentenceIndex = tokenPosition.SentenceIndex;
                var tokenIndex = 0;
                var splitIndex = 0;
                if (forward)
                {
                    tokenIndex = _sentences[sentenceIndex].Count - 1;
                    var sentenceTokenRange = _sentences[sentenceIndex].GetRangeInTextForTokenAtIndex(tokenIndex);
                    splitIndex = sentenceTokenRange.Length;
                }
                position = TokenPosition.Factory(
                    sentenceIndex,
                    tokenIndex,
                    splitIndex);
            }
            else if (forward)
            {
                if (tokenPosition.SentenceIndex < _sentences.Count - 1)
                {
                    position = TokenPosition.Factory(tokenPosition.SentenceIndex + 1, 0, 0);
                }
                // Failure
                else return false;
            }
            else
            {
                if (tokenPosition.SentenceIndex > 0)
                {
                    var sentenceIndex = tokenPosition.SentenceIndex - 1;
                    var tokenIndex = _sentences[sentenceIndex].Count - 1;
                    var sentenceTokenRange = _sentences[sentenceIndex].GetRangeInTextForTokenAtIndex(tokenIndex);

                    position = TokenPosition.Factory(
                        sentenceIndex,
                        tokenIndex,
                        sentenceTokenRange.Length);
                }
                // Failure
                else return false;
            }
            return true;
        }
        #endregion
        #region Text
        /// <summary>
        /// Converts a token position to message coordinates by offsetting the sentence-relative
        /// token range by the sentence's location in the message; sentence 0 is used without an
        /// offset. For example, a token at 3 with length 4 in a sentence starting at 20 becomes 23
        /// with length 4. Any negative component yields the empty range at 0.
        /// </summary>
        private BritezaRange<int> GetRangeForTokenPosition(TokenPosition position)
        {
            if (position.SentenceIndex < 0 || position.TokenIndex < 0 || position.SplitIndex < 0)
            {
                return new BritezaRange<int>(0, 0);
            }
            // Get range in text for token *at sentence level*
            var tokenRange = _sentences[position.SentenceIndex].GetRangeInTextForTokenAtIndex(position.TokenIndex);
            // If we're in a later sentence, adjust the token range by the length up to the sentence of interest.
            if (position.SentenceIndex > 0)
            {
                var sentenceRange = _sentences.GetRangeInTextForTokenAtIndex(position.SentenceIndex);
                tokenRange = tokenRange.Offset(sentenceRange.Location);
            }
            return tokenRange;
        }
        /// <summary>
        /// Returns the span from the first member token's start to the last member token's end, in
        /// message coordinates, leaving out the sentence's leading whitespace. For example, with a
        /// sentence at 10, a first token at 2 and a last token at 8 with length 4, the result is
        /// location 12 with length 10. An out-of-range index yields the empty range at 0.
        /// </summary>
        private BritezaRange<int> GetEffectiveRangeForSentenceIndex(int sentenceIndex)
        {
            if (sentenceIndex < 0 || sentenceIndex >= _sentences.Count)
            {
                return new BritezaRange<int>(0, 0);
            }
            var sentence = _sentences[sentenceIndex];
            // Get the full range of the sentence considered as a "token" within the message.
            var unconditionedSentenceTokenRange = _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex);

            // Ignore leading whitespaces, because they're covered by the previous sentence (by rule).
            var firstMemberTokenRange = sentence.GetRangeInTextForTokenAtIndex(0);
            var lastMemberTokenRange = sentence.GetRangeInTextForTokenAtIndex(sentence.Count - 1);
            var effectiveTokenRange = new BritezaRange<int>(unconditionedSentenceTokenRange.Location + firstMemberTokenRange.Location, lastMemberTokenRange.Location + lastMemberTokenRange.Length - firstMemberTokenRange.Location);
            return effectiveTokenRange;
        }
        #endregion
        #region Autospace logic
        /// <summary>
        /// Moves the caret to the start of the next word only when the unforced lookup returns a
        /// different position than the caret's own token. If the caret is inside a word, both
        /// positions match and the caret stays. If no next position exists at all, the caret goes
        /// to the end of the text.
        /// </summary>
        private void TryAutoAdvance()
        {
            var characterIndex = Caret.EffectiveIndex;
            // The success result is not checked here; the position produced is only used in the
            // equality test below.
            TryGetTokenPositionForCharacterIndex(characterIndex, out var currentTokenPosition);
            var foundNextToken = TryComputeAdjacentWordTokenPositionForCharacterIndex(characterIndex, true, false, out var nextTokenPosition);
            if (foundNextToken && !nextTokenPosition.Equals(currentTokenPosition))
            {
                var nextTokenRange = GetRangeForTokenPosition(nextTokenPosition);
                var nextIndex = nextTokenRange.Location;
                Caret = TextCaret.Factory(nextIndex, Caret.Overtype);
            }
            else if (!foundNextToken)
            {
                Caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), Caret.Overtype);
            }
        }
        /// <summary>
        /// Adds an autospace only when several conditions hold: the message has sentences, the
        /// context's language model is null or the same as the last sentence's, the model separates
        /// unbound tokens with exactly one space, and no trailing context remains (or only one,
        /// which the caller will discard). It returns true even when the last word already had
        /// trailing whitespace and nothing was added.
        /// </summary>
        private bool TryAddAutospace(
            ITokenContext context,
            TrailingTokenBehavior firstTrailingTokenBehavior)
        {
            if (_sentences.Count <= 0)
            {
                return false;
            }
            var activeLanguageModel = _sentences.Last().LanguageModel;
            if (activeLanguageModel != context.LanguageModel && context.LanguageModel != null)
            {
                return false;
            }
            if (!activeLanguageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal))
            {
                return false;
            }

            if (context.TrailingContextTokens.Count == 0
             || firstTrailingTokenBehavior == TrailingTokenBehavior.Discard && context.TrailingContextTokens.Count == 1)
            {
                var lastWord = _sentences.Last().Last();
                if (lastWord.GetWhitespace(WhitespaceEdge.Trailing).Count == 0)
                {
                    lastWord.AddAttachment(new Autospace(), null);
                    // After the word changes, the last sentence and the last symbol token are
                    // removed and appended again, so each collection goes back through its Append
                    // path with the updated word.
                    _sentences.Append(_sentences.RemoveLast(1));
                    _symbolTokens.Append(_symbolTokens.RemoveLast(1));
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks only at the first Autospace in the last word's trailing whitespace. It removes it
        /// only when that Autospace is the final item or sits next to a LineBreak. For example,
        /// [LineBreak, Autospace] loses its autospace, while [Autospace, Autospace] keeps both.
        /// </summary>
        private void TryRemoveAutospace()
        {
            if (_sentences.Count > 0)
            {
                var lastWord = _sentences.Last().Last();
                IReadOnlyList<IWhitespace> whitespace = lastWord.GetWhitespace(WhitespaceEdge.Trailing);
                var autospace = whitespace.OfType<Autospace>().FirstOrDefault();

                bool IsValid()
                {
                    var index = whitespace.IndexOf(autospace);
                    if (index == whitespace.Count - 1)
                    {
                        return true;
                    }
                    if (index > 0 && whitespace[index - 1] is LineBreak)
                    {
                        return true;
                    }
                    if (index < whitespace.Count - 1 && whitespace[index + 1] is LineBreak)
                    {
                        return true;
                    }
                    return false;
                }

                if (autospace == null)
                {
                    return;
                }
                if (IsValid())
                {
                    lastWord.RemoveAttachment(autospace);
                    // Removal uses the same remove-and-append pass over both collections as
                    // TryAddAutospace.
                    _sentences.Append(_sentences.RemoveLast(1));
                    _symbolTokens.Append(_symbolTokens.RemoveLast(1));
                }
            }
        }
        #endregion
        #region Transliteration
        /// <summary>
        /// Applies the language model's default keyboard transliteration when one exists. With no
        /// transliteration, or no matches, the input comes back unchanged and numCharactersToSpeak
        /// keeps the caller's value.
        /// </summary>
        private string TransliterateTextIfNecessary(
                ILanguageModel languageModel,
                string inputText,
                ref int numCharactersToSpeak)
        {
            var transliteratedText = inputText;
            var keyboardTransliteration = languageModel.DefaultKeyboardTransliteration;
            if (keyboardTransliteration != null)
            {
                var matches = keyboardTransliteration.Apply(inputText, out transliteratedText);
                if (matches.Count > 0)
                {
                    var lastMatch = matches.Last();
                    // The substring starts at the last match's Item3 and runs for Item4 characters
                    // of the transliterated text. Its code point length becomes the number of
                    // characters to speak.
                    var unmatchedTail = transliteratedText.Substring(lastMatch.Item3, lastMatch.Item4);
                    numCharactersToSpeak = unmatchedTail.GetCodePointLength();
                }
            }
            return transliteratedText;
        }
        #endregion
        /// <summary>
        /// Delegates to the language model, which judges the sentence at index together with an
        /// optional following token; index must be a valid sentence index.
        /// </summary>
        private bool IsCompleteSentence(int index, ILanguageModel languageModel, IWordToken nextToken = null)
        {
            var sentence = _sentences[index];
            return languageModel.IsCompleteSentence(sentence, nextToken);
        }
        /// <summary>
        /// Returns -1 when the caret has no starting token position, and otherwise the sentence
        /// that contains the caret's start.
        /// </summary>
        private int GetCurrentSentenceIndex()
        {
            var (fromTokenPosition, _) = GetTokenPositionsForTextCaret();
            if (fromTokenPosition == null)
            {
                return -1;
            }
            return fromTokenPosition.Value.SentenceIndex;
        }
        /// <summary>
        /// Falls back to the page set's active model when the message is empty, when the sentence
        /// lookup finds nothing, or when the sentence has no tokens. Without a caret position, the
        /// last sentence is used. ElementAtOrDefault returns null for an out-of-range index instead
        /// of throwing.
        /// </summary>
        private ILanguageModel GetActiveLanguageModel()
        {
            var activeLanguageModel = _ownerPageSet.ActiveLanguageModel;
            if (_sentences.Count == 0)
            {
                return activeLanguageModel;
            }
            var (fromTokenPosition, _) = GetTokenPositionsForTextCaret();
            var sentenceIndex = fromTokenPosition?.SentenceIndex ?? (_sentences.Count - 1);
            var sentence = _sentences.ElementAtOrDefault(sentenceIndex);
            if (sentence == null)
            {
                return activeLanguageModel;
            }
            if (sentence.Count == 0)
            {
                return activeLanguageModel;
            }
            return sentence.LanguageModel;
        }
        /// <summary>
        /// Inflectors without a language model are ignored. Otherwise the inflector is added to the
        /// manual group for its model, and that group is created on first use.
        /// </summary>
        private void DoAddManualInflector(IInflector inflector)
        {
            var languageModel = inflector.LanguageModel;
            if (languageModel == null)
            {
                return;
            }
            var inflectorGroup = GetOrCreateGetManualInflectorGroup(languageModel);
            inflectorGroup.Add(inflector, true);
        }
    }
}
