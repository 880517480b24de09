using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// How the lines of a paragraph are set: their justification across the text box.
    /// </summary>
    public class ParaFormat
    {
        public ParaFormat(HorizontalJust horzJust)
        {
            HorzJust = horzJust;
        }

        public HorizontalJust HorzJust { get; }
    }
}
