/*
 * Tests one tagged token against an optional tag pattern and an optional text pattern, and the
 * token matches only when every pattern that was given matches.
 */
using System;
using System.Text.RegularExpressions;

namespace Briteza.LanguageModel.Core
{
    public class TaggedTokenMatcher : ITaggedTokenMatcher
    {
        private readonly Regex _tagRegex;
        private readonly Func<string, string> _textNormalizer;
        private readonly Regex _textRegex;

        public TaggedTokenMatcher(string tagRegex, string textRegex, Func<string, string> textNormalizer)
        {
            // A null pattern leaves that side unconstrained, so with both null every token
            // matches. The infinite timeout puts no time limit on a match.
            _textRegex = textRegex == null ? null : new Regex(textRegex, RegexOptions.None, Regex.InfiniteMatchTimeout);
            _tagRegex = tagRegex == null ? null : new Regex(tagRegex, RegexOptions.None, Regex.InfiniteMatchTimeout);
            _textNormalizer = textNormalizer;
        }

        public bool IsMatch(ITaggedToken token)
        {
            if (_tagRegex != null && !_tagRegex.IsMatch(token.Tag)) return false;
            if (_textRegex != null)
            {
                // The normalizer applies only to the text, never to the tag, and it runs only
                // after the tag check has passed.
                var normalizedText = _textNormalizer == null ? token.Text : _textNormalizer(token.Text);
                if (!_textRegex.IsMatch(normalizedText)) return false;
            }

            return true;
        }
    }
}
