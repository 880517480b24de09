using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Snap.Core.Common;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Copies of an attributed text with attributes added or taken off, or with its whitespace
    /// normalized.
    /// </summary>
    public static class AttributedTextExtensions
    {
        /// <summary>
        /// The ranges carrying any of the attributes.
        /// </summary>
        public static IEnumerable<BritezaRange<int>> GetAttributes(this IAttributedText attributedText, TextAttribute attributes)
        {
            return attributedText.GetTextRangesForAttributes(attributes).Select(a => a.Range);
        }

        /// <summary>
        /// The same text with each single attribute of the flags added over its whole length.
        /// </summary>
        public static IAttributedText AddingAttributes(this IAttributedText attributedText, TextAttribute attributes)
        {
            return attributedText.AddingAttributes(new[] { attributes });
        }

        public static IAttributedText AddingAttributes(this IAttributedText attributedText, IEnumerable<TextAttribute> attributes)
        {
            var wholeText = new BritezaRange<int>(0, attributedText.Text.GetCodePointLength());
            var added = attributes
                .SelectMany(a => System.Enum.GetValues(typeof(TextAttribute)).Cast<TextAttribute>()
                    .Where(flag => flag != TextAttribute.None && flag != TextAttribute.All && a.HasFlag(flag)))
                .Distinct()
                .Select(flag => (flag, wholeText));
            return new AttributedString(attributedText.Text, attributedText.GetTextRangesForAttributes(TextAttribute.All).Concat(added).ToList());
        }

        /// <summary>
        /// The same text without any range of the attributes.
        /// </summary>
        public static IAttributedText RemovingAttributes(this IAttributedText attributedText, TextAttribute attributes)
        {
            return new AttributedString(attributedText.Text, attributedText.GetTextRangesForAttributes(TextAttribute.All & ~attributes));
        }

        /// <summary>
        /// The text with each run of whitespace turned into one space; the attribute ranges move
        /// with the characters they cover.
        /// </summary>
        public static IAttributedText NormalizingWhitespace(this IAttributedText attributedText)
        {
            var characters = attributedText.Text.GetCharacters().ToList();
            // newIndexes[i] is where character i (or, for a dropped one, the next kept one) lands.
            var newIndexes = new int[characters.Count + 1];
            var kept = new List<string>();
            for (var i = 0; i < characters.Count; i++)
            {
                newIndexes[i] = kept.Count;
                if (!string.IsNullOrWhiteSpace(characters[i]))
                {
                    kept.Add(characters[i]);
                }
                else if (i == 0 || !string.IsNullOrWhiteSpace(characters[i - 1]))
                {
                    kept.Add(" ");
                }
            }
            newIndexes[characters.Count] = kept.Count;

            int Map(int index) => newIndexes[System.Math.Max(0, System.Math.Min(index, characters.Count))];
            var ranges = attributedText.GetTextRangesForAttributes(TextAttribute.All)
                .Select(a => (a.Attribute, new BritezaRange<int>(Map(a.Range.Location), Map(a.Range.Location + a.Range.Length) - Map(a.Range.Location))))
                .ToList();
            return new AttributedString(kept.Combine(""), ranges);
        }
    }
}
