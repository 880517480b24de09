/*
 * How an input method marks the item it highlights.
 */
namespace PelteMex.Atom
{
    public enum HighlightStyle
    {
        None,
        Outline,
        Invert,
        Overlay,
        Zoom
    }
}
