// Win2D stand-in (renderer not rebuilt): vertical text alignments.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasVerticalAlignment
    {
        Top,
        Bottom,
        Center
    }
}
