// Win2D stand-in (renderer not rebuilt): DistantSpecularEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class DistantSpecularEffect
    {
        private DistantSpecularEffect()
        {
        }
    }
}
