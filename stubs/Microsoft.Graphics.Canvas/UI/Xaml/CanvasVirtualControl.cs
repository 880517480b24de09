// Win2D stand-in (renderer not rebuilt): CanvasVirtualControl.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasVirtualControl
    {
        private CanvasVirtualControl()
        {
        }
    }
}
