// Win2D stand-in (renderer not rebuilt): CanvasSpriteBatch.
namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasSpriteBatch
    {
        private CanvasSpriteBatch()
        {
        }
    }
}
