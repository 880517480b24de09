// Win2D stand-in (renderer not rebuilt): horizontal text alignments.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasHorizontalAlignment
    {
        Left,
        Right,
        Center,
        Justified
    }
}
