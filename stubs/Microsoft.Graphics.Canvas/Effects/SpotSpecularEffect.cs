// Win2D stand-in (renderer not rebuilt): SpotSpecularEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class SpotSpecularEffect
    {
        private SpotSpecularEffect()
        {
        }
    }
}
