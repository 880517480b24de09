// Win2D stand-in (renderer not rebuilt): CanvasSvgNamedElement.
namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgNamedElement
    {
        private CanvasSvgNamedElement()
        {
        }
    }
}
