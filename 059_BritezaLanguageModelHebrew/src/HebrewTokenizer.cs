/*
 * Tokenizes Hebrew text so that one-letter prepositional prefixes become tokens of their own, and
 * can glue them back onto the next word. WordTokenize runs the base tokenizer and passes each
 * token through SeparateElidedWords. That method consults the lexicon to decide whether to split a
 * prefix off. ElidedWordTokenize consumes that output and merges adjacent tokens wherever
 * GetBinding reports Elision. The static prefix set drives both the splitting and the rebinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Hebrew
{
	public class HebrewTokenizer : BasicTokenizer
	{
		/// <summary>
		/// These single letters are matched by ElisionPrefixFinder and also make a standalone token
		/// bind forward in GetBinding.
		/// </summary>
		public static IWordSet PrepositionPrefixes = new WordSet { "ב", "ו", "ל", "ה", "מ", "כ", "ש" };

		public static PrefixFinder ElisionPrefixFinder = new PrefixFinder(PrepositionPrefixes);
		private readonly HebrewLanguageModel _hebrewLanguageModel;
		private readonly Lexicon _hebrewLexicon;

		public HebrewTokenizer(HebrewLanguageModel hebrewLanguageModel, Lexicon hebrewLexicon) : base(new System.Globalization.CultureInfo("he"))
		{
			_hebrewLanguageModel = hebrewLanguageModel;
			_hebrewLexicon = hebrewLexicon;
		}

		protected override HashSet<string> SentenceTerminators { get; } = new HashSet<string> { "׃", ".", "!", "?" };

		protected override Dictionary<string, bool[]> InterwordPunctuations { get; } = new Dictionary<string, bool[]>
		{
			{ "׳\u200e", new[]{ true, true } },
			{ "״\u200e", new[]{ true, true } },

			{ "'", new[]{ true, true } },
			{ "\"", new[]{ true, true } },
			{ "׃", new[]{ true, false } },
			{ ".", new[]{ true, false } },
			{ "!", new[]{ true, false } },
			{ "?", new[]{ true, false } },
			{ ",", new[]{ true, false } },
			{ ":", new[]{ true, false } },
			{ ";", new[]{ true, false } },
			{ ")", new[]{ true, false } },
			{ "(", new[]{ false, true} }
		};

		protected override HashSet<string> OnlyInterwordPunctuationChars { get; } = new HashSet<string> { "׃", "!", "?", ";", ")", "(" };


		/// <summary>
		/// A new empty dictionary is built on every access, so no abbreviations are recognized.
		/// </summary>
		protected override Dictionary<string, bool> Abbreviations => new Dictionary<string, bool>();


		/// <summary>
		/// Only the first token decides: the boundary is crossed after a sentence terminator or an
		/// ellipsis, and token2 is ignored.
		/// </summary>
		protected override bool CrossesSentenceBoundary(string token1, string token2)
		{
			if (token1 == null)
			{
				return false;
			}

			if (IsSentenceTerminator(token1))
			{
				return true;
			}

			return token1.Equals(Ellipses, StringComparison.Ordinal);
		}

		public override TokenBinding GetBinding(string token1, string token2)
		{
			if (string.IsNullOrEmpty(token1))
			{
				return TokenBinding.None;
			}
			if (string.IsNullOrEmpty(token2))
			{
				return TokenBinding.None;
			}

			TokenBinding result = base.GetBinding(token1, token2);
			if (result != TokenBinding.None)
			{
				return result;
			}

			// Checked only when the base binding is None, so a lone prefix letter such as "ב"
			// binds to whatever token follows it.
			if (PrepositionPrefixes.Contains(CultureInfo.TextInfo.ToLower(token1)))
			{
				return TokenBinding.Elision;
			}

			return result;
		}

		/// <summary>
		/// Splits Hebrew words up by separating their prepositional prefixes.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>The list of tokens in a text, separating any combined prepositions in the tokenization.</returns>
		public override IEnumerable<string> WordTokenize(string text)
		{
			return base.WordTokenize(text).SelectMany<string, string>(SeparateElidedWords);
		}



		protected virtual IEnumerable<string> SeparateElidedWords(string word)
		{
			// Tracks how many code points remain unemitted; reaching zero means the whole word was
			// consumed as a prefix.
			int count = CodePointLength(word);

			string lowerWord = CultureInfo.TextInfo.ToLower(word);

			// Skip if it's a Prepositional word
			if (!_hebrewLexicon.GetWordSet("PrepositionWords").Contains(lowerWord))
			{
				int prefixLength = 0;
				// The prefix is found on the lowercased copy, but the pieces are cut from the
				// original word by the same length, preserving its casing.
				if (ElisionPrefixFinder.Find(lowerWord, out prefixLength))
				{
					string suffix = SuffixString(lowerWord, prefixLength);
					// Only one prefix is removed per word; the remaining suffix is not searched
					// again.
					if (_hebrewLexicon.IsMemberOf(suffix, "NOUN") || PrepositionPrefixes.Contains(suffix))
					{
						yield return PrefixString(word, prefixLength);
						count -= prefixLength;
						if (count == 0)
						{
							yield break;
						}

						word = SuffixString(word, prefixLength);
					}
				}
			}

			// An empty input word yields nothing.
			if (count > 0)
			{
				yield return word;
			}
		}

		/// <summary>
		/// Interpret some combination of words joined into single tokens by binding them together.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>The list tokens arising in a text, each representing separate words by Hebrew's
		/// definition and combining prepositions with their following words.</returns>
		public IEnumerable<string> ElidedWordTokenize(string text)
		{
			using (var words = WordTokenize(text).GetEnumerator())
			{
				if (!words.MoveNext())
				{
					yield break;
				}
				string word = words.Current;
				while (words.MoveNext())
				{
					string nextWord = words.Current;
					// The binding test uses the accumulated word, so after "ב" is merged with a
					// noun the result is no longer a prefix letter.
					if (GetBinding(word, nextWord) == TokenBinding.Elision)
					{
						word += nextWord;
					}
					else
					{
						yield return word;
						word = nextWord;
					}
				}
				yield return word;
			}
		}
	}
}
