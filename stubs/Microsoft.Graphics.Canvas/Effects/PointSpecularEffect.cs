// Win2D stand-in (renderer not rebuilt): PointSpecularEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class PointSpecularEffect
    {
        private PointSpecularEffect()
        {
        }
    }
}
