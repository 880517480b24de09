// Win2D stand-in (renderer not rebuilt): EdgeDetectionEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class EdgeDetectionEffect
    {
        private EdgeDetectionEffect()
        {
        }
    }
}
