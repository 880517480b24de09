namespace PelteMex.Atom
{
    /// <summary>
    /// One line of a TextContent as it was laid out: its text and its height in the content's
    /// font.
    /// </summary>
    public class TextLine
    {
        public TextLine(int index, string text, float height)
        {
            Index = index;
            Text = text;
            Height = height;
        }

        /// <summary>
        /// The line's place among the lines of its content, from 0.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The line's text, with the white space it was broken after.
        /// </summary>
        public string Text { get; }

        public float Height { get; }
    }
}
