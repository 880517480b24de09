using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    public class Whitespace : IWhitespace
    {
        /// <summary>
        /// A single trailing space.
        /// </summary>
        public Whitespace() : this(WhitespaceEdge.Trailing)
        {
        }

        /// <summary>
        /// Trailing whitespace of the given text.
        /// </summary>
        public Whitespace(string value) : this(WhitespaceEdge.Trailing)
        {
            Value = value;
        }

        public Whitespace(WhitespaceEdge edge)
        {
            Edge = edge;
        }

        /// <summary>
        /// A single space, whichever edge is given, unless a value is given.
        /// </summary>
        public string Value { get; } = " ";
        public WhitespaceEdge Edge { get; }
        public IWordToken WhitespaceProviderToken { get; set; }
    }
}
