// Win2D stand-in (renderer not rebuilt): CanvasScaledFont.
namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasScaledFont
    {
        private CanvasScaledFont()
        {
        }
    }
}
