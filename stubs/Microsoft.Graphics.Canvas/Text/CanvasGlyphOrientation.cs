// Win2D stand-in (renderer not rebuilt): glyph orientations.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasGlyphOrientation
    {
        Upright,
        Clockwise90Degrees,
        Clockwise180Degrees,
        Clockwise270Degrees
    }
}
