/*
 * A whitespace token holding a newline, trailing unless another edge is given;
 * WhitespaceProviderToken is a settable reference to another word token.
 */
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    public class LineBreak : IWhitespace
    {
        /// <summary>
        /// A trailing line break.
        /// </summary>
        public LineBreak() : this(WhitespaceEdge.Trailing)
        {
        }

        public LineBreak(WhitespaceEdge edge)
        {
            Edge = edge;
        }

        public string Value { get; } = "\n";
        public WhitespaceEdge Edge { get; }
        public IWordToken WhitespaceProviderToken { get; set; }
    }
}
