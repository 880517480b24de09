// Win2D stand-in (renderer not rebuilt): CanvasTypography.
namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasTypography
    {
        private CanvasTypography()
        {
        }
    }
}
