// Win2D stand-in (renderer not rebuilt): CanvasSvgTextElement.
namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgTextElement
    {
        private CanvasSvgTextElement()
        {
        }
    }
}
