/*
 * Forwards each ILanguageModel member to a wrapped model so a subclass can change a few behaviors
 * and inherit the rest. Every call reads WrappedLanguageModel at call time, so nothing is cached
 * and returned sequences are the wrapped model's own. Only Name, CultureInfo, WordPredictor and
 * DefaultKeyboardTransliteration are virtual, and GetWordSet is the one member that does not
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briteza.LanguageModel.Core.Impl
{
  /// <summary>
  /// Not abstract, but the protected constructor means instances come only from subclasses.
  /// </summary>
  public class WrapperLanguageModel : ILanguageModel
  {
    /// <summary>
    /// Protected and not readonly, so a subclass may swap the target later, and every forwarded
    /// member then goes to the new model; the constructor does not check for null, and with a null
    /// field every forwarded member throws NullReferenceException on use.
    /// </summary>
    protected ILanguageModel WrappedLanguageModel;
    /// <summary>
    /// Stores the model as given; no member of it is called here.
    /// </summary>
    protected WrapperLanguageModel(ILanguageModel wrappedLanguageModel)
    {
      WrappedLanguageModel = wrappedLanguageModel;
    }
    // ILanguageModel

    public virtual string Name => WrappedLanguageModel.Name;
    /// <summary>
    /// Virtual, so a subclass can report a different culture than the wrapped model.
    /// </summary>
    public virtual CultureInfo CultureInfo => WrappedLanguageModel.CultureInfo;
    /// <summary>
    /// Virtual, letting a subclass supply its own predictor while the rest still delegates.
    /// </summary>
    public virtual IWordPredictor WordPredictor => WrappedLanguageModel.WordPredictor;
    /// <summary>
    /// Non-virtual from here on: a subclass cannot override this or the other non-virtual members,
    /// only hide them with new, which calls through a WrapperLanguageModel-typed reference do not
    /// see.
    /// </summary>
    public IKeyboardKeyModifier KeyboardKeyModifier => WrappedLanguageModel.KeyboardKeyModifier;
    public IReadOnlyDictionary<IPosClass, IReadOnlyList<IPosSubclass>> PosClasses => WrappedLanguageModel.PosClasses;

    /// <summary>
    /// Inflection members pass straight through; the wrapper adds no inflection behavior of its
    /// own.
    /// </summary>
    public IInflectorCollection InflectorCollection => WrappedLanguageModel.InflectorCollection;
    public bool SupportsInflection => WrappedLanguageModel.SupportsInflection;
    public bool SupportsNullSubjectInflection => WrappedLanguageModel.SupportsNullSubjectInflection;
    public IInflector ResetInflector => WrappedLanguageModel.ResetInflector;
    /// <summary>
    /// modelKey defaults to 0 when called through this type and is passed on explicitly, so the
    /// wrapped model's own default is not used here.
    /// </summary>
    public IInflector GetPredictiveInflector(IEnumerable<IWordToken> precedingContextTokens, int modelKey = 0)
      => WrappedLanguageModel.GetPredictiveInflector(precedingContextTokens, modelKey);
    /// <summary>
    /// Both out values and the return value are exactly those of the wrapped call.
    /// </summary>
    public bool GetNullSubjectInflector(string subject, out IInflector inflector, out Func<IReadOnlyList<IWordToken>, int, bool> validateFunc)
      => WrappedLanguageModel.GetNullSubjectInflector(subject, out inflector, out validateFunc);
    public void InflectWordTokenForStartOfSentence(IWordToken startWordToken) => WrappedLanguageModel.InflectWordTokenForStartOfSentence(startWordToken);
    public string GetLocalizedInflectorString(string language, string key) => WrappedLanguageModel.GetLocalizedInflectorString(language, key);

    /// <summary>
    /// Tokenizing and joining follow the wrapped model's rules exactly.
    /// </summary>
    public IEnumerable<IEnumerable<IWordToken>> SentenceTokenize(string text) => WrappedLanguageModel.SentenceTokenize(text);
    public IEnumerable<IWordToken> WordTokenize(string text) => WrappedLanguageModel.WordTokenize(text);
    public IReadOnlyList<(string Separator, IWordToken WordToken)> WordParse(string text, out string trailingWhitespace)
      => WrappedLanguageModel.WordParse(text, out trailingWhitespace);
    public string UnboundTokenSeparator => WrappedLanguageModel.UnboundTokenSeparator;
    /// <summary>
    /// Both FactoryWordToken overloads forward, so tokens created here come from the wrapped model.
    /// </summary>
    public IWordToken FactoryWordToken(string word) => WrappedLanguageModel.FactoryWordToken(word);
    public IWordToken FactoryWordToken(IWordToken wordToken) => WrappedLanguageModel.FactoryWordToken(wordToken);
    /// <summary>
    /// Virtual, the last of the four overridable members.
    /// </summary>
    public virtual ITransliteration DefaultKeyboardTransliteration => WrappedLanguageModel.DefaultKeyboardTransliteration;
    public Func<IWordToken, IReadOnlyList<IWordToken>> GetGrammarUpdater(IReadOnlyList<IWordToken> sentence) => WrappedLanguageModel.GetGrammarUpdater(sentence);
    /// <summary>
    /// Both out flags are those set by the wrapped model, and whatever it returns, including null,
    /// comes back unchanged.
    /// </summary>
    public IWordToken TryGetContraction(IWordToken firstWordToken, IWordToken secondWordToken, out ContractionUsage usage, out bool resymbolate)
      => WrappedLanguageModel.TryGetContraction(firstWordToken, secondWordToken, out usage, out resymbolate);
    public string Join(IEnumerable<IWordToken> wordTokens) => WrappedLanguageModel.Join(wordTokens);
    public TokenBinding GetBinding(IWordToken token1, IWordToken token2) => WrappedLanguageModel.GetBinding(token1, token2);
    public string GetSeparator(IWordToken token1, IWordToken token2) => WrappedLanguageModel.GetSeparator(token1, token2);
    public bool IsCompleteSentence(IEnumerable<IWordToken> tokens, IWordToken nextToken) => WrappedLanguageModel.IsCompleteSentence(tokens, nextToken);
    /// <summary>
    /// Both punctuation checks take the character as a string and forward it as is.
    /// </summary>
    public bool IsInterwordPunctuation(string character) => WrappedLanguageModel.IsInterwordPunctuation(character);
    public bool IsOnlyInterwordPunctuation(string character) => WrappedLanguageModel.IsOnlyInterwordPunctuation(character);

    /// <summary>
    /// Lexical lookups return the wrapped model's sequences directly, so any deferred evaluation
    /// happens when the caller enumerates them.
    /// </summary>
    public IEnumerable<string> GetMorphemes(IEnumerable<IWordToken> wordTokens) => WrappedLanguageModel.GetMorphemes(wordTokens);
    public IEnumerable<string> GetLemmas(string word) => WrappedLanguageModel.GetLemmas(word);
    public IEnumerable<ILexeme> GetLexemes(string word) => WrappedLanguageModel.GetLexemes(word);
    public IEnumerable<string> GetPosClasses(string word) => WrappedLanguageModel.GetPosClasses(word);
    public int GetRawLexemeFrequency(string word) => WrappedLanguageModel.GetRawLexemeFrequency(word);
    public IEnumerable<string> GetAllForms(string word) => WrappedLanguageModel.GetAllForms(word);
    public string GetPredictedPartOfSpeechForTokenAtIndex(IReadOnlyList<IWordToken> sentenceTokens, int index)
      => WrappedLanguageModel.GetPredictedPartOfSpeechForTokenAtIndex(sentenceTokens, index);
    /// <summary>
    /// Does not delegate: it ignores name and the wrapped model and returns a new WordSet on each
    /// call, so two calls never share one instance.
    /// </summary>
    public IWordSet GetWordSet(string name) => new WordSet();
    /// <summary>
    /// The symbol methods pass the type argument explicitly and forward every optional argument;
    /// omitted ones arrive as this declaration's defaults, null or 0.
    /// </summary>
    public IEnumerable<TSymbol> SymbolSearch<TSymbol>(string text, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null, int maxSymbolSearchTokens = 0) where TSymbol : class
      => WrappedLanguageModel.SymbolSearch<TSymbol>(text, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider, maxSymbolSearchTokens);
    /// <summary>
    /// Search term and match options go to the wrapped model unchanged.
    /// </summary>
    public IEnumerable<Tuple<TSymbol, string>> BoardmakerSymbolSearch<TSymbol>(string searchTerm, MatchOptions matchOptions, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider) where TSymbol : class
      => WrappedLanguageModel.BoardmakerSymbolSearch<TSymbol>(searchTerm, matchOptions, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider);
    /// <summary>
    /// wordLength and regexPattern are handed over as given; this wrapper does not compile or check
    /// the pattern.
    /// </summary>
    public IEnumerable<Tuple<string, IEnumerable<TSymbol>>> BoardmakerPatternSymbolSearch<TSymbol>(int wordLength, string regexPattern, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider) where TSymbol : class
      => WrappedLanguageModel.BoardmakerPatternSymbolSearch<TSymbol>(wordLength, regexPattern, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider);
    public IEnumerable<TSymbol> GetSymbolsForText<TSymbol>(string text, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
      => WrappedLanguageModel.GetSymbolsForText<TSymbol>(text, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
    /// <summary>
    /// Context and tokens to symbolate are forwarded as the same enumerables, so a lazy sequence is
    /// enumerated by the wrapped model, not here.
    /// </summary>
    public IEnumerable<Tuple<IReadOnlyList<IWordToken>, TSymbol>> SymbolateTokens<TSymbol>(IEnumerable<IWordToken> precedingContextTokens, IEnumerable<IWordToken> tokensToSymbolate, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
      => WrappedLanguageModel.SymbolateTokens<TSymbol>(precedingContextTokens, tokensToSymbolate, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
    public TSymbol GetSymbolForWord<TSymbol>(string word, IReadOnlyList<IWordToken> precedingContextTokens, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
      => WrappedLanguageModel.GetSymbolForWord<TSymbol>(word, precedingContextTokens, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
    /// <summary>
    /// TKey is passed through, so keys pair with symbols as the wrapped model produces them.
    /// </summary>
    public IEnumerable<KeyValuePair<TKey, TSymbol>> GetSymbolsForWords<TKey, TSymbol>(IEnumerable<KeyValuePair<TKey, string>> keyedWords, IReadOnlyList<IWordToken> precedingContextTokens, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
      => WrappedLanguageModel.GetSymbolsForWords<TKey, TSymbol>(keyedWords, precedingContextTokens, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
    /// <summary>
    /// Forwards the labelled search with all seven arguments in their declared order.
    /// </summary>
    public IEnumerable<Tuple<TSymbol, string>> SymbolSearchWithLabels<TSymbol>(string text, Func<int, IEnumerable<int>> relatedSenseIdsFromSenseIdProvider, Func<Tuple<int, string>, IEnumerable<Tuple<int, string>>> symbolIdsFromSenseIdProvider, Func<Tuple<int, string>, string, Tuple<TSymbol, string>> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<Tuple<int, string>>> fallbackSymbolIdFromTextProvider = null, int maxSymbolSearchTokens = 0) where TSymbol : class
      => WrappedLanguageModel.SymbolSearchWithLabels<TSymbol>(text, relatedSenseIdsFromSenseIdProvider, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider, maxSymbolSearchTokens);
  }
}
