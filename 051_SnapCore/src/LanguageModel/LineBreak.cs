namespace Snap.Core.LanguageModel
{
    public class LineBreak : IWhitespace
    {
        public LineBreak(WhitespaceEdge edge)
        {
            Edge = edge;
        }

        /// <summary>
        /// Always a single newline, whichever edge is given.
        /// </summary>
        public string Value { get; } = "\n";
        public WhitespaceEdge Edge { get; }
    }
}
