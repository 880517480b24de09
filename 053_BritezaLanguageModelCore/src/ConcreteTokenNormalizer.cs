/*
 * Adapts two caller-supplied delegates to ITokenNormalizer: Normalize and IsNormalized each
 * forward the word straight to their own delegate, and nothing keeps the two delegates' answers
 * consistent.
 */
using System;

namespace Briteza.LanguageModel.Core
{
    /// <summary>
    /// A simple token normalizer which takes callbacks in its constructor.
    /// </summary>
    public class ConcreteTokenNormalizer : ITokenNormalizer
    {
        private readonly Func<string, bool> _isNormalizedFunc;
        private readonly Func<string, string> _normalizeFunc;

        /// <summary>
        /// Neither delegate is checked here, so a null one fails only when its method is called.
        /// </summary>
        public ConcreteTokenNormalizer(Func<string, string> normalizeFunc, Func<string, bool> isNormalizedFunc)
        {
            _normalizeFunc = normalizeFunc;
            _isNormalizedFunc = isNormalizedFunc;
        }

        public string Normalize(string word)
        {
            return _normalizeFunc(word);
        }

        public bool IsNormalized(string word)
        {
            return _isNormalizedFunc(word);
        }
    }
}
