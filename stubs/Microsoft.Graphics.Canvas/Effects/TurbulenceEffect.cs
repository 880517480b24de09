// Win2D stand-in (renderer not rebuilt): TurbulenceEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class TurbulenceEffect
    {
        private TurbulenceEffect()
        {
        }
    }
}
