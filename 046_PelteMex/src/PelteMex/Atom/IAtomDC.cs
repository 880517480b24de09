using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// The device context a main window is drawn and measured through.
    /// </summary>
    public interface IAtomDC
    {
        /// <summary>
        /// Records the atom's render data for the current render cycle. False when the atom lies
        /// outside the area the cycle draws, so that its children are left out as well.
        /// </summary>
        bool DrawAtom(Atom atom);

        /// <summary>
        /// The width and height of the text in the font.
        /// </summary>
        SizeF MeasureText(string text, FontDescr font);

        /// <summary>
        /// The index of the white space to break the text after so that the part up to it fits the
        /// width; -1 when there is none.
        /// </summary>
        int SplitAt(string text, FontDescr font, float maxWidth);

        /// <summary>
        /// The index of the last character of the longest start of the text that fits the width.
        /// </summary>
        int SplitAtExact(string text, FontDescr font, float maxWidth);
    }
}
