/*
 * Lexicon that knows no words: every word lookup returns null, false, zero or an empty sequence,
 * and contractions are always refused with ContractionUsage.Avoid. It still exposes one
 * part-of-speech class, OTHER, which has no subclasses. GetWordSet and GetWordMap return a new
 * object for any name, so those two never return null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Impl.Stubs
{
	public class StubLexicon : ILexicon
	{
		/// <summary>
		/// One list holding a single StubPosClass; PosClasses returns this same instance every
		/// time, so it always has exactly one entry.
		/// </summary>
		private readonly List<IPosClass> _posClasses = new List<IPosClass>{new StubPosClass()};

		#region IContractionModel

		public string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
		{
			// Avoid means no contraction is provided, and the null return means there is no
			// contracted form; resymbolate is always false.
			usage = ContractionUsage.Avoid;
			resymbolate = false;

			return null;
		}

		/// <summary>
		/// Returns null, not an empty sequence, so any caller that enumerates the result has to
		/// check for null first.
		/// </summary>
		public IEnumerable<string> GetMorphemes(string word)
		{
			return null;
		}

		#endregion IContractionModel

		#region ILexicon

		public IReadOnlyList<IPosClass> PosClasses => _posClasses;

		public ILexeme GetLexeme(string word, ITokenNormalizer normalizer, string posClassName)
		{
			// Null for every word, class and normalizer, so callers get no lexeme to read a lemma
			// or senses from.
			return  null;
		}

		/// <summary>
		/// Ignores the normalizer, category and flagsPredicate; the result is empty for every word.
		/// </summary>
		public IEnumerable<int> GetSenseIds(string word, ITokenNormalizer normalizer, string posCategoryName = null, System.Func<InflectionSenseFlags, bool> flagsPredicate = null)
		{
			return Enumerable.Empty<int>();
		}

		public bool IsMemberOf(string word, string posCategoryName)
		{
			return false;
		}

		public IEnumerable<int> GetSenseIdsForPhrasesContainingWord(string word)
		{
			return Enumerable.Empty<int>();
		}

		public IEnumerable<int> GetAllSenseIds(string word, System.Func<InflectionSenseFlags, bool> flagsPredicate = null)
		{
			return Enumerable.Empty<int>();
		}

		public IEnumerable<System.Tuple<int, string>> SenseSearch(string searchTerm, MatchOptions matchOptions)
		{
			return Enumerable.Empty<System.Tuple<int, string>>();
		}

		public bool IsMemberOfPosSubclass(string word, string posSubclassNamePrefix, string posSubclassNameSuffix)
		{
			return false;
		}

		/// <summary>
		/// Returns null for every word rather than echoing the input spelling.
		/// </summary>
		public string GetCanonicalSpelling(string word, string posClassName)
		{
			return null;
		}

		/// <summary>
		/// Both frequency lookups report 0 for every word, so any ranking by frequency ties all
		/// words.
		/// </summary>
		public int GetRawWordFrequency(string word, string posClassName)
		{
			return 0;
		}

		public int GetRawLexemeFrequency(string word)
		{
			return 0;
		}

		public IEnumerable<System.Tuple<string, string, string>> Lemmatize(string word)
		{
			return Enumerable.Empty<System.Tuple<string, string, string>>();
		}

		public IEnumerable<System.Tuple<string, string, string, int, int>> ScoredLemmatize(string word)
		{
			return Enumerable.Empty<System.Tuple<string, string, string, int, int>>();
		}

		/// <summary>
		/// Null for every word and subclass name, so no inflected form is ever produced.
		/// </summary>
		public string Inflect(string word, string posSubclassName)
		{
			return null;
		}

		public IEnumerable<string> GetAllWordForms(string lemmaWord, string posClassName)
		{
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Creates a new WordSet on each call regardless of name, so two calls never share an
		/// instance.
		/// </summary>
		public IWordSet GetWordSet(string name)
		{
			return new WordSet();
		}

		public IEnumerable<string> DefinedWordsSets => Enumerable.Empty<string>();

		/// <summary>
		/// Likewise creates a new WordMap per call and ignores the name.
		/// </summary>
		public IWordMap GetWordMap(string name)
		{
			return new WordMap();
		}

		public IEnumerable<System.Tuple<string, IReadOnlyList<int>>> PatternSenseSearch(int wordlength, string regexPattern)
		{
			return Enumerable.Empty<System.Tuple<string, IReadOnlyList<int>>>();
		}

		public IEnumerable<string> DefinedWordsMaps => Enumerable.Empty<string>();

		public IEnumerable<string> GetLabelsForSenseId(int senseId)
		{
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Null for every sense id and search text, so no display label is ever chosen.
		/// </summary>
		public string GetBestDisplayLabelForSenseId(int senseId, string text)
		{
			return null;
		}

		#endregion ILexicon

		/// <summary>
		/// The only part-of-speech class, named OTHER; enumerating it yields no subclasses.
		/// </summary>
		private class StubPosClass : IPosClass
		{
			public string Name => "OTHER";

			public IEnumerator<IPosSubclass> GetEnumerator()
			{
				return Enumerable.Empty<IPosSubclass>().GetEnumerator();
			}

			/// <summary>
			/// The non-generic enumerator forwards to the generic one, so both views yield the same
			/// empty sequence.
			/// </summary>
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
