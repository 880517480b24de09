/*
 * Holds an ordered template of token matchers and checks whether it fits the end of a token
 * context. Matchers are appended through the Add overloads, which together with IEnumerable allow
 * collection-initializer syntax. IsMatch lines up the template's last matcher with the context's
 * last token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core
{
    public class TrailingContextMatcher : IEnumerable<ITaggedTokenMatcher>
    {
        private readonly Func<string, string> _defaultTextNormalizer;

        private readonly List<ITaggedTokenMatcher> _trailingTemplate = new List<ITaggedTokenMatcher>();

        public TrailingContextMatcher(Func<string, string> textNormalizer = null)
        {
            _defaultTextNormalizer = textNormalizer;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        public IEnumerator<ITaggedTokenMatcher> GetEnumerator()
        {
            return _trailingTemplate.GetEnumerator();
        }

        public bool IsMatch(IReadOnlyList<ITaggedToken> context)
        {
            // A context shorter than the template can't match, while an empty template matches any
            // context.
            if (context.Count < _trailingTemplate.Count) return false;

            // Both sequences are walked from their ends. Template [A, B] against tokens [x, y, z]
            // tests B on z and then A on y, and All stops at the first failure.
            return ReverseEnumerate(_trailingTemplate).Zip(ReverseEnumerate(context), (matcher, token) => matcher.IsMatch(token)).All(matches => matches);
        }

        public void Add(string tagRegex, string textRegex)
        {
            // The matcher gets the normalizer that was given to the constructor.
            _trailingTemplate.Add(new TaggedTokenMatcher(tagRegex, textRegex, _defaultTextNormalizer));
        }

        public void Add(string tagRegex, string textRegex, Func<string, string> textNormalizer)
        {
            _trailingTemplate.Add(new TaggedTokenMatcher(tagRegex, textRegex, textNormalizer));
        }

        public void Add(ITaggedTokenMatcher matcher)
        {
            _trailingTemplate.Add(matcher);
        }

        private static IEnumerable<T> ReverseEnumerate<T>(IReadOnlyList<T> list)
        {
            for (var i = list.Count - 1; i >= 0; i--) yield return list[i];
        }
    }
}
