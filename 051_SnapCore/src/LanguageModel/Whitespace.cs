namespace Snap.Core.LanguageModel
{
    public class Whitespace : IWhitespace
    {
        public Whitespace(WhitespaceEdge edge)
        {
            Edge = edge;
        }

        /// <summary>
        /// Always a single space, whichever edge is given.
        /// </summary>
        public string Value { get; } = " ";
        public WhitespaceEdge Edge { get; }
    }
}
