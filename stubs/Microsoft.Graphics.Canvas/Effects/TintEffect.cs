// Win2D stand-in (renderer not rebuilt): TintEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class TintEffect
    {
        private TintEffect()
        {
        }
    }
}
