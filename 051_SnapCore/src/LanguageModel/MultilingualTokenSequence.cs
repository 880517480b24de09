/*
 * Routes attribute changes and queries from a sequence of word-token sequences down to its tokens,
 * converting between positions in the whole sequence's text and positions within each token.
 * Separator and binding decisions are passed to the first token of each pair.
 */
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;


namespace Snap.Core.LanguageModel
{
public abstract class MultilingualTokenSequence<T> : TokenSequence<T>
    where T : WordTokenSequence
{
    public override void SetAttributesForTextRange(BritezaRange<int> range, TextAttribute attributes)
    {
        // Ranges that already carry the attributes are clipped to the requested range, and only
        // those overlaps are set; the whole range is set only when nothing overlaps. For example,
        // range 5..10 with the attribute already on 8..12 sets only 8..10.
        var textRanges = this.GetTextRangesForAttributes(attributes).Select(tuple => tuple.Item2.Intersect(range)).Where(r => !r.IsEmpty()).ToList();
        if (textRanges.Count == 0)
        {
            var textRange = range;
            Handle(textRange);
        } else
        {
            foreach (var textRange in textRanges)
                Handle(textRange);
        }

        void Handle(BritezaRange<int> textRange)
        {
            // The callback's index counts from the first token touched, so tokenIndex is added to
            // reach the token in this sequence.
            this.GetTokenTextRangesForTextRange(textRange, out var tokenIndex).ForEach(
                (tokenTextRange, index) =>
                {
                    var token = this[index + tokenIndex];
                    token.SetAttributesForTextRange(tokenTextRange, attributes);
                });
        }
    }

    public override IReadOnlyCollection<(TextAttribute, BritezaRange<int>)> GetTextRangesForAttributes(TextAttribute attributes)
    {
        return GetTextRangesFoAttributes(attributes).ToList();

        IEnumerable<(TextAttribute, BritezaRange<int>)> GetTextRangesFoAttributes(TextAttribute attribute)
        {
            for (var i = 0; i < Count; i++)
            {
                var token = this[i];
                // Token ranges are local to the token, so each is shifted by the token's start in
                // the sequence text to become a sequence position.
                var sequenceRange = GetRangeInTextForTokenAtIndex(i);
                var tuples = token.GetTextRangesForAttributes(attribute);
                foreach (var (textAttribute, tokenTextRange) in tuples)
                    yield return (textAttribute, tokenTextRange.Offset(sequenceRange.Location));
            }
        }
    }

    protected sealed override string GetSeparator(T token1, T token2)
    {
        return token1.GetSeparator(token2);
    }

    protected sealed override bool AreBound(T token1, T token2, TokenBinding tokenBindingMask)
    {
        return token1.AreBound(token2, tokenBindingMask);
    }
}
}
