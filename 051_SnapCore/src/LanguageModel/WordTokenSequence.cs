/*
 * Specializes the token sequence for word tokens by handing binding and separator decisions to a
 * language model and taking whitespace from each token. Each token gets this sequence as its
 * attachment listener, so whitespace changes flow back into the base class's character map.
 * Formatting goes the other way: a text range is split into token-relative ranges and applied to
 * each token, and format attachments are gathered back into sequence-text ranges.
 */
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
	public class WordTokenSequence : TokenSequence<IWordToken>, IToken
	{
		public WordTokenSequence(ILanguageModel languageModel, IEnumerable<IWordToken> tokens = null)
		{
			// This must be set before Append, because appending asks the language model for
			// separators and bindings.
			LanguageModel = languageModel;
			if (tokens != null)
			{
				Append(tokens);
			}
		}

		#region Properties

		public ILanguageModel LanguageModel { get; }

		#endregion

		#region Methods

		public string GetSeparator(WordTokenSequence nextWordTokenSequence)
		{
			// Sequences from different language models are compared by reference and always get a
			// single space.
			if (LanguageModel != nextWordTokenSequence.LanguageModel)
			{
				return " ";
			}

			// Either token is null when its sequence is empty, and it is passed on to the model as
			// is.
			var token1 = this.LastOrDefault();
			var token2 = nextWordTokenSequence.FirstOrDefault();
			return GetSeparator(token1, token2);
		}

		public bool AreBound(WordTokenSequence nextWordTokenSequence, TokenBinding tokenBindingMask)
		{
			if (LanguageModel != nextWordTokenSequence.LanguageModel)
			{
				return false;
			}

			var token1 = this.LastOrDefault();
			var token2 = nextWordTokenSequence.FirstOrDefault();
			return AreBound(token1, token2, tokenBindingMask);
		}

		public override void SetAttributesForTextRange(BritezaRange<int> range, TextAttribute attributes)
		{
			// Existing ranges that carry any requested attribute are clipped to the range. Only
			// those overlaps are formatted, and the whole range only when there are none. For
			// example, with bold at (2,3) and range (0,10), only (2,3) is formatted.
			var onlyChanged = GetTextRangesForAttributes(attributes)
				.Select(t => t.Item2.Intersect(range))
				.Where(r => !r.IsEmpty())
				.ToList();

			if (onlyChanged.Count == 0)
			{
				FormatTextRange(range);
				return;
			}

			foreach (var changed in onlyChanged)
			{
				FormatTextRange(changed);
			}

			// Local helper methods
			void FormatTextRange(BritezaRange<int> textRange)
			{
				var tokenTextRanges = GetTokenTextRangesForTextRange(textRange, out var startIndex);

				for (int i = 0; i < tokenTextRanges.Count; i++)
				{
					var token = this[i + startIndex];

					var fullTokenRange = GetRangeInTextForTokenAtIndex(i + startIndex);
					// Token ranges from GetTokenTextRangesForTextRange start at 0 for each token,
					// so a whole-token match is (0, token length).
					var fullTokenTextRange = new BritezaRange<int>(0, fullTokenRange.Length);
					var formatRange = tokenTextRanges[i];
					if (formatRange.Equals(fullTokenTextRange))
					{
						// if the range is the whole token let's just format the whole token
						token.Format(attributes);
					}
					else
					{
						// Otherwise we should format just the range
						token.Format(formatRange, attributes);
					}
				}
			}
		}

		public override IReadOnlyCollection<(TextAttribute, BritezaRange<int>)> GetTextRangesForAttributes(TextAttribute attributes)
		{
			var attributesWithRanges = new List<(TextAttribute, BritezaRange<int>)>();
			for (int i = 0; i < Count; i++)
			{
				var token = this[i];
				var tokenRange = GetRangeInTextForTokenAtIndex(i);
				foreach (var attachment in token.GetAttachments().OfType<FormatAttachment>())
				{
					// Attachment ranges are relative to the token; a null range covers the whole
					// token.
					var tokenFormatRange = attachment.Range?.Offset(tokenRange.Location);
					var formatRange = tokenFormatRange != null ? tokenRange.Intersect(tokenFormatRange.Value) : tokenRange;
					if (!formatRange.IsEmpty() && (attachment.Attributes & attributes) != 0)
					{
						attributesWithRanges.Add((attachment.Attributes, formatRange));
					}
				}
			}

			return attributesWithRanges;
		}

		#endregion

		#region Overrides of TokenSequence<IWordToken>

		protected override string GetSeparator(IWordToken token1, IWordToken token2)
		{
			// ~default(TokenBinding) sets every flag, so any kind of binding means no separator.
			if (AreBound(token1, token2, ~default(TokenBinding)))
			{
				// token1.Text and token2.Text are bound so no need for further separation
				return "";
			}

			return LanguageModel.GetSeparator(token1, token2);
		}

		protected override bool AreBound(IWordToken token1, IWordToken token2, TokenBinding tokenBindingMask)
		{
			return LanguageModel.AreBound(token1, token2, tokenBindingMask);
		}

		protected override void AddTokenAttachmentListener(int tokenIndex)
		{
			this[tokenIndex].AddAttachmentListener(this);
		}

		protected override void RemoveTokenAttachmentListener(int tokenIndex)
		{
			this[tokenIndex].RemoveAttachmentListener(this);
		}

		protected override IReadOnlyList<IWhitespace> GetTokenWhitespace(int tokenIndex, WhitespaceEdge edge)
		{
			return this[tokenIndex].GetWhitespace(edge);
		}
		
		#endregion
	}
}
