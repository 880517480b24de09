/*
 * A highlight can go on a screen model item, an atom or bare screen rectangles. The item and atom
 * calls take the same on flag, style, colour and zoom that an IScreenModelItem keeps.
 */
using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// Draws input-method feedback (highlights and pending selections) on the platform's screen.
    /// </summary>
    public interface IScreenModelHelper
    {
        bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
        bool HighlightAtom(Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
        bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious);
        bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious);
        /// <summary>
        /// percentage is the 0 to 100 progress that an item keeps in PendingSelectionPercentage.
        /// </summary>
        bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor);
    }
}
