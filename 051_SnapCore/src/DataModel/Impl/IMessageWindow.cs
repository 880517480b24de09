/*
 * Defines the message window: text and symbol tokens built up by inserting buttons, characters or
 * text, with carets, highlights, undo and redo, word prediction, inflection and speech. The caret
 * and highlight types are aliased from the MessageWindow scope in Snap.Core.DataModel.Impl.
 * Inflectors come from the caller or from the Get...Inflector methods, each keyed by an
 * ILanguageModel. Inflection state changes are surfaced through the InflectionStateChanged event
 * or through SubscribeInflectionStateChanged.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;
using Snap.Core.Services;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using TextCaret = Snap.Core.DataModel.Impl.MessageWindow.TextCaret;
using SymbolTokenHighlight = Snap.Core.DataModel.Impl.MessageWindow.SymbolTokenHighlight;
using TextTokenHighlight = Snap.Core.DataModel.Impl.MessageWindow.TextTokenHighlight;
using SymbolCaret = Snap.Core.DataModel.Impl.MessageWindow.SymbolCaret;

namespace Snap.Core.DataModel.Impl
{
    public interface IMessageWindow
    {
        bool CanRedo { get; }

        bool CanUndo { get; }

        TextCaret Caret { get; }

        ConditionEvaluator ConditionEvaluator { get; }

        SymbolTokenHighlight CurrentSymbolTokenHighlight { get; }

        TextTokenHighlight CurrentTextHighlight { get; }

        CultureInfo GrammarCultureInfo { get; }

        bool IsInChatMode { get; }

        bool IsSpeaking { get; }

        bool IsSpeakingMessageWindowContents { get; }

        bool IsTextSelected { get; }

        KeyboardControlState KeyboardState { get; }

        SymbolCaret SymbolTokenCaret { get; }

        IObservableSymbolTokenCollection SymbolTokens { get; }

        string Text { get; }

        IAttributedText TextContents { get; }

        bool WordIsCurrentlyBeingEdited { get; }

        WordPredictionInfo WordPredictionInfo { get; }

        event EventHandler<EventArgs> InflectionStateChanged;

        void AddManualInflector(IInflector inflector);

        /// <summary>
        /// Besides the inflector, takes a check over a list of word tokens and an int, and a
        /// callback that is given a bool when validity changes.
        /// </summary>
        void AddStickyManualInflector(
            IInflector inflector,
            Func<IReadOnlyList<IWordToken>, int, bool> validationFunc,
            Action<bool> onValidityChanged);

        void Clear();

        void DeleteSelection();

        void DeleteWord();

        /// <summary>
        /// Declared directly, because the interface does not extend IDisposable, so a using
        /// statement cannot dispose a reference typed as IMessageWindow.
        /// </summary>
        void Dispose();

        bool EvaluateConditionExpression(string expression);

        string GetEffectiveText();

        IAttributedText GetEffectiveTextContents();

        /// <summary>
        /// inflected is an out flag set alongside the returned string.
        /// </summary>
        string GetInflectedFormOfLastUnboundWord(IInflector inflector, out bool inflected);

        IInflector GetManualInflector(ILanguageModel languageModel);

        IInflector GetPredictiveInflector(ILanguageModel forLanguageModel);

        /// <summary>
        /// Input pairs map TKey to a word, and output pairs map the same TKey type to an image.
        /// </summary>
        IEnumerable<KeyValuePair<TKey, IBritezaImage>> GetSymbolsForPotentialNextWords<TKey>(
            IEnumerable<KeyValuePair<TKey, string>> potentialNextWords,
            ILanguageModel languageModel);

        void InflectLastWordToken(IInflector inflector, bool speakInflection);

        void InsertButton(Button button, bool speak, bool replaceLastWord = false);

        void InsertCharacters(IEnumerable<string> characters, ILanguageModel languageModel,
           bool speakWords, bool speakCharacters, IBritezaSound recording = null);

        void InsertText(IAttributedText attributedText, bool speak);

        void InsertText(string text, bool speak);
        
        void OnUtterance(Utterance utterance, IEnumerable<SentenceToken> sentences = null);

        void Redo();

        void ResetInflectionState();

        /// <summary>
        /// Positions count Unicode code points, not UTF-16 chars, so a character outside the Basic
        /// Multilingual Plane counts once though a string holds it as two chars.
        /// </summary>
        void SetCaretPosition(int codePointIndex);

        void SetCaretPosition(BritezaRange<int> codePointRange);

        void Speak();

        void SpeakCurrentSentence(UtteranceType utteranceType);

        IDisposable SubscribeInflectionStateChanged(EventHandler<EventArgs> eventHandler);

        void ToggleChatMode();

        void Undo();
    }
}
