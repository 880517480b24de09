// Win2D stand-in (renderer not rebuilt): CanvasSwapChain.
namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasSwapChain
    {
        private CanvasSwapChain()
        {
        }
    }
}
