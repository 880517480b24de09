/*
 * Pairs a text with ranges tagged by text attribute, grouping the ranges per attribute in a
 * dictionary so callers can pull out every range whose attribute falls inside a flag mask.
 */
using System.Collections.Generic;
using Snap.Core.LanguageModel;
using System.Linq;
using Briteza.DataStructures;
using TextAttribute = Snap.Core.LanguageModel.TextAttribute;

namespace Snap.Core.Common
{
    public class AttributedString : IAttributedText
    {
        private readonly Dictionary<TextAttribute, List<BritezaRange<int>>> _attributesAndRanges;

        public AttributedString(string text)
        {
            _attributesAndRanges = new Dictionary<TextAttribute, List<BritezaRange<int>>>();

            Text = text;
        }

        /// <summary>
        /// Ranges that share an attribute are appended to one list in input order; duplicates are
        /// kept, and a null collection throws in the foreach.
        /// </summary>
        public AttributedString(string text, IReadOnlyCollection<(TextAttribute Attribute, BritezaRange<int> Range)> attributes)
        {
            _attributesAndRanges = new Dictionary<TextAttribute, List<BritezaRange<int>>>();
            Text = text;

            foreach (var attribute in attributes)
            {
                if (!_attributesAndRanges.TryGetValue(attribute.Attribute, out var rangesList))
                {
                    rangesList = new List<BritezaRange<int>>();
                    _attributesAndRanges[attribute.Attribute] = rangesList;
                }

                rangesList.Add(attribute.Range);
            }
        }

        public string Text { get; }

        /// <summary>
        /// Returns a materialised list so the dictionary is read once per call; HasFlag needs every
        /// bit of the key set in the mask, so for mask A|B the ranges keyed A, B or A|B come back
        /// but not A|C, and a key whose value is zero always matches.
        /// </summary>
        public IReadOnlyCollection<(TextAttribute Attribute, BritezaRange<int> Range)> GetTextRangesForAttributes(TextAttribute attributes)
        {
            return EnumerateRanges().ToList();

            IEnumerable<(TextAttribute Attribute, BritezaRange<int> Range)> EnumerateRanges()
            {
                foreach (var kvp in _attributesAndRanges)
                {
                    if (!attributes.HasFlag(kvp.Key)) 
                        continue;

                    foreach (var sizedRanges in kvp.Value)
                    {
                        yield return (kvp.Key, sizedRanges);
                    }
                }
            }
        }
    }
}
