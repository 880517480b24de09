/*
 * Per-language facade for tokenizing, parsing and joining text, inflecting and contracting word
 * tokens, looking up lexical data and mapping words to symbols. Inflection is reached through the
 * inflector collection, a reset inflector, a predictive inflector chosen from preceding context,
 * and a null-subject inflector. The symbol methods are generic: the caller supplies functions that
 * turn a sense id into symbol ids and a symbol id plus text into a symbol, so the model never
 * depends on the symbol type.
 */
using System;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface ILanguageModel
	{
		string Name { get; }
		System.Globalization.CultureInfo CultureInfo { get; }
		IWordPredictor WordPredictor { get; }
		IKeyboardKeyModifier KeyboardKeyModifier { get; }

		/// <summary>
		/// Maps each part-of-speech class to the list of its subclasses.
		/// </summary>
		IReadOnlyDictionary<IPosClass, IReadOnlyList<IPosSubclass>> PosClasses { get; }

		bool SupportsInflection { get; }

		bool SupportsNullSubjectInflection { get; }
		IInflectorCollection InflectorCollection { get; }
		IInflector ResetInflector { get; }

		string UnboundTokenSeparator { get; }

		ITransliteration DefaultKeyboardTransliteration { get; }

		/// <summary>
		/// Chooses an inflector from the tokens that precede the current one; modelKey is optional
		/// and defaults to 0.
		/// </summary>
		IInflector GetPredictiveInflector(IEnumerable<IWordToken> precedingContextTokens, int modelKey = 0);

		/// <summary>
		/// The bool result tells whether a null-subject inflector exists for the subject; the out
		/// values give that inflector and a validation function over a token list and an int.
		/// </summary>
		bool GetNullSubjectInflector(string subject, out IInflector inflector, out Func<IReadOnlyList<IWordToken>, int, bool> validateFunc);
		void InflectWordTokenForStartOfSentence(IWordToken startWordToken);
		string GetLocalizedInflectorString(string language, string key);

		IEnumerable<IEnumerable<IWordToken>> SentenceTokenize(string text);
		IEnumerable<IWordToken> WordTokenize(string text);
		/// <summary>
		/// Each result pairs a word token with its separator string, and any whitespace left after
		/// the last token comes back through trailingWhitespace.
		/// </summary>
		IReadOnlyList<(string Separator, IWordToken WordToken)> WordParse(string text, out string trailingWhitespace);
		/// <summary>
		/// Builds a model-specific token, either from raw text or, in the overload below, from an
		/// existing token of any implementation.
		/// </summary>
		IWordToken FactoryWordToken(string word);
		IWordToken FactoryWordToken(IWordToken wordToken);
		/// <summary>
		/// Returns a function bound to the given sentence that maps one token to a list of tokens.
		/// </summary>
		Func<IWordToken, IReadOnlyList<IWordToken>> GetGrammarUpdater(IReadOnlyList<IWordToken> sentence);
		/// <summary>
		/// usage receives one of the ContractionUsage levels and resymbolate a flag; both are set
		/// along with the returned token.
		/// </summary>
		IWordToken TryGetContraction(IWordToken firstWordToken, IWordToken secondWordToken, out ContractionUsage usage, out bool resymbolate);
		string Join(IEnumerable<IWordToken> wordTokens);
		/// <summary>
		/// Binding and separator are both decided for an ordered pair of tokens, so swapping the
		/// arguments may change the result.
		/// </summary>
		TokenBinding GetBinding(IWordToken token1, IWordToken token2);
		string GetSeparator(IWordToken token1, IWordToken token2);
		/// <summary>
		/// nextToken is optional and defaults to null, so the check can run on the tokens alone.
		/// </summary>
		bool IsCompleteSentence(IEnumerable<IWordToken> tokens, IWordToken nextToken = null);
		bool IsInterwordPunctuation(string character);
		bool IsOnlyInterwordPunctuation(string character);
		IEnumerable<string> GetMorphemes(IEnumerable<IWordToken> wordTokens);
		IEnumerable<string> GetLemmas(string word);
		IEnumerable<ILexeme> GetLexemes(string word);
		IEnumerable<string> GetPosClasses(string word);
		int GetRawLexemeFrequency(string word);
		IEnumerable<string> GetAllForms(string word);
		string GetPredictedPartOfSpeechForTokenAtIndex(IReadOnlyList<IWordToken> sentenceTokens, int index);
		IWordSet GetWordSet(string name);

		/// <summary>
		/// flagsPredicate filters senses by their InflectionSenseFlags, and
		/// fallbackSymbolIdFromTextProvider maps text straight to symbol ids; both default to null,
		/// and maxSymbolSearchTokens defaults to 0.
		/// </summary>
		IEnumerable<TSymbol> SymbolSearch<TSymbol>(string text, System.Func<int, IEnumerable<int> > symbolIdsFromSenseIdProvider, System.Func<int, string, TSymbol> symbolFromSymbolIdProvider, System.Func<InflectionSenseFlags, bool> flagsPredicate = null, System.Func<string, IEnumerable<int> > fallbackSymbolIdFromTextProvider = null, int maxSymbolSearchTokens = 0) where TSymbol : class;
		/// <summary>
		/// Same search as SymbolSearch, but ids travel with a label string and each resulting
		/// symbol is returned paired with a label.
		/// </summary>
		IEnumerable<System.Tuple<TSymbol, string> > SymbolSearchWithLabels<TSymbol>(string text, System.Func<int, IEnumerable<int> > relatedSenseIdsFromSenseIdProvider, System.Func<System.Tuple<int, string>, IEnumerable<System.Tuple<int, string> > > symbolIdsFromSenseIdProvider, System.Func<System.Tuple<int, string>, string, System.Tuple<TSymbol, string>> symbolFromSymbolIdProvider, System.Func<InflectionSenseFlags, bool> flagsPredicate = null, System.Func<string, IEnumerable<System.Tuple<int, string> > > fallbackSymbolIdFromTextProvider = null, int maxSymbolSearchTokens = 0) where TSymbol : class;

		/// <summary>
		/// Searches by term using the given MatchOptions and returns each symbol with a string.
		/// </summary>
		IEnumerable<Tuple<TSymbol, string>> BoardmakerSymbolSearch<TSymbol>(string searchTerm, MatchOptions matchOptions, System.Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, System.Func<int, string, TSymbol> symbolFromSymbolIdProvider) where TSymbol : class;
		/// <summary>
		/// Searches by word length and regex pattern and returns each matched string with its
		/// symbols.
		/// </summary>
		IEnumerable<Tuple<string, IEnumerable<TSymbol>>> BoardmakerPatternSymbolSearch<TSymbol>(int wordLength, string regexPattern, System.Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, System.Func<int, string, TSymbol> symbolFromSymbolIdProvider) where TSymbol : class;

		IEnumerable<TSymbol> GetSymbolsForText<TSymbol>(string text, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class;
		/// <summary>
		/// Takes the preceding context separately from the tokens to symbolate; each result pairs a
		/// list of tokens with one symbol.
		/// </summary>
		IEnumerable<Tuple<IReadOnlyList<IWordToken>, TSymbol>> SymbolateTokens<TSymbol>(IEnumerable<IWordToken> precedingContextTokens, IEnumerable<IWordToken> tokensToSymbolate, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class;
		TSymbol GetSymbolForWord<TSymbol>(string word, IReadOnlyList<IWordToken> precedingContextTokens, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class;
		/// <summary>
		/// Each word arrives with a caller-chosen key, and each result keeps that key beside its
		/// symbol.
		/// </summary>
		IEnumerable<KeyValuePair<TKey, TSymbol>> GetSymbolsForWords<TKey, TSymbol>(IEnumerable<KeyValuePair<TKey, string>> keyedWords, IReadOnlyList<IWordToken> precedingContextTokens, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class;
	}
}
