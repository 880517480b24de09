// Win2D stand-in (renderer not rebuilt): one glyph of a glyph run.
namespace Microsoft.Graphics.Canvas.Text
{
    public struct CanvasGlyph
    {
        public int Index;
        public float Advance;
    }
}
