/*
 * Extends the contraction model with part-of-speech classes, lemmatization and inflection,
 * frequencies, sense-id lookups and searches, and named word sets and maps. Sense lookups take an
 * optional predicate over InflectionSenseFlags so callers can filter senses by their flags.
 */
using System;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	/// <summary>
	/// Picks how SenseSearch compares its search term: whole match, prefix, substring or suffix.
	/// </summary>
	public enum MatchOptions
	{
		MatchComplete = 0,
		MatchBeginsWith = 1,
		MatchContains = 2,
		MatchEndsWith = 3,
	}

	/// <summary>
	/// Bit flags, so values combine; None is 0 and each other member occupies its own bit.
	/// </summary>
	[Flags]
	public enum InflectionSenseFlags
	{
		None = 0,
		DoNotAutoSymbolate = 1,
		NoPronoun = 2,
		Inflected = 4,
	}

	public interface ILexicon : IContractionModel
    {
		IReadOnlyList<IPosClass> PosClasses { get; }
	    IEnumerable<string> DefinedWordsSets { get; }
		IEnumerable<string> DefinedWordsMaps { get; }

		ILexeme GetLexeme(string word, ITokenNormalizer normalizer, string posClassName);
	    /// <summary>
	    /// posCategoryName and flagsPredicate are optional and default to null.
	    /// </summary>
	    IEnumerable<int> GetSenseIds(string word, ITokenNormalizer normalizer, string posCategoryName = null, Func<InflectionSenseFlags, bool> flagsPredicate = null);
		bool IsMemberOf(string word, string posCategoryName);
		bool IsMemberOfPosSubclass(string word, string posSubclassNamePrefix, string posSubclassNameSuffix);
	    string GetCanonicalSpelling(string word, string posClassName);
	    int GetRawWordFrequency(string word, string posClassName);
		int GetRawLexemeFrequency(string word);
		IEnumerable<Tuple<string, string, string>> Lemmatize(string word);
	    /// <summary>
	    /// Lemmatize yields string triples, and ScoredLemmatize yields five-part tuples that add
	    /// two integers.
	    /// </summary>
	    IEnumerable<Tuple<string, string, string, int, int>> ScoredLemmatize(string word);
	    string Inflect(string word, string posSubclassName);
		IEnumerable<string> GetAllWordForms(string lemmaWord, string posClassName);

	    IEnumerable<int> GetSenseIdsForPhrasesContainingWord(string word);
	    IEnumerable<int> GetAllSenseIds(string word, Func<InflectionSenseFlags, bool> flagsPredicate = null);

		IEnumerable<string> GetLabelsForSenseId(int senseId);
		string GetBestDisplayLabelForSenseId(int senseId, string searchTerm);
	    IEnumerable<Tuple<int, string>> SenseSearch(string searchTerm, MatchOptions matchOptions);
	    /// <summary>
	    /// Takes a word length and a regex pattern and yields each matching string with its list of
	    /// sense ids.
	    /// </summary>
	    IEnumerable<Tuple<string, IReadOnlyList<int>>> PatternSenseSearch(int wordlength, string regexPattern);

	    IWordSet GetWordSet(string name);
	    IWordMap GetWordMap(string name);
    }
}
