// Win2D stand-in (renderer not rebuilt): the metrics (per em) of the one plain font the stand-in
// lays text out with.
namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasFontFace
    {
        internal static readonly CanvasFontFace Plain = new CanvasFontFace();

        private CanvasFontFace()
        {
        }

        public float Ascent => CanvasTextLayout.AscentPerEm;

        public float Descent => CanvasTextLayout.LineHeightPerEm - CanvasTextLayout.AscentPerEm;

        public float LineGap => 0f;
    }
}
