// Win2D stand-in (renderer not rebuilt): CanvasTextRenderingParameters.
namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasTextRenderingParameters
    {
        private CanvasTextRenderingParameters()
        {
        }
    }
}
