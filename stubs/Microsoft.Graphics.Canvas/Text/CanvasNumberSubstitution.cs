// Win2D stand-in (renderer not rebuilt): CanvasNumberSubstitution.
namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasNumberSubstitution
    {
        private CanvasNumberSubstitution()
        {
        }
    }
}
