/*
 * Word token holding replacement text, with null stored as empty, plus the range in the original
 * text it replaces.
 */
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    public class ReplacedToken : IWordToken
    {
        public ReplacedToken(string text, BritezaRange<int> contextRange)
        {
            Text = text ?? string.Empty;
            ContextRange = contextRange;
        }

        public BritezaRange<int> ContextRange { get; }

        public string Text { get; }
    }

}
