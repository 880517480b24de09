// Win2D stand-in (renderer not rebuilt): CanvasSwapChainPanel.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasSwapChainPanel
    {
        private CanvasSwapChainPanel()
        {
        }
    }
}
