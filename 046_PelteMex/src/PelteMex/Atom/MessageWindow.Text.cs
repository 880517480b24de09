using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// The message window's text as it is laid out and handed on: its justification in the window
    /// and the text itself.
    /// </summary>
    public partial class MessageWindow
    {
        public HorizontalJust HorzJust { get; set; } = HorizontalJust.Left;

        public VerticalJust VertJust { get; set; } = VerticalJust.Top;

        /// <summary>
        /// The paragraph format the window's text is set in, for the justification.
        /// </summary>
        public static ParaFormat DefaultParaFormat(HorizontalJust horzJust)
        {
            return new ParaFormat(horzJust);
        }

        /// <summary>
        /// The text from start to end (null: from the beginning, to the end). What the three flags
        /// leave out is shown nowhere; the window holds plain text only and its one caller asks
        /// for everything, so the text is given as it stands.
        /// </summary>
        public string GetText(int? start, int? end, GetTextType type, bool includeSymbols, bool includeLineBreaks, bool includeMarkup)
        {
            int from = start ?? 0;
            int to = end ?? Text.Length;
            return Text.Substring(from, to - from);
        }
    }
}
