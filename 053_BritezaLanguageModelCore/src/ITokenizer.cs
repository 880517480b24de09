using System;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	/// <summary>
	/// All sets every bit, so it also covers any binding kind added later. NoSpace and Bind are
	/// the Italian model's names for None (two tokens the base tokenizer leaves apart) and
	/// Elision.
	/// </summary>
	[Flags]
	public enum TokenBinding
	{
		None = 0,
		All = ~0,
		InterWordPunctuation = 1,
		Elision = 2,
		InflectionSource = 4,
		Trailing = 8,
		RightToLeft = 16,
		NoSpace = None,
		Bind = Elision,
	}

	public interface ITokenizer
	{
		string UnboundTokenSeparator { get; }

		IEnumerable<string> WordTokenize(string text);
		(IReadOnlyList<(int startIndex, int length)> words, IReadOnlyList<(int startIndex, int length)> whitespace) WordParse(string text);
		IEnumerable<IEnumerable<string>> SentenceTokenize(string text);

		string GetSeparator(string token1, string token2);
		TokenBinding GetBinding(string token1, string token2);
		string Join(IEnumerable<string> tokens);
		/// <summary>
		/// nextToken lets the decision depend on what follows the sentence.
		/// </summary>
		bool IsCompleteSentence(IEnumerable<string> sentence, string nextToken);

		bool IsInterwordPunctuation(string character);
		bool IsOnlyInterwordPunctuation(string character);

		bool IsCapitalized(string word);
		/// <summary>
		/// Adjusts the case of the first character of word using referenceWord.
		/// </summary>
		string MatchFirstCharUpper(string word, string referenceWord);
	}
}
