// Win2D stand-in (renderer not rebuilt): SaturationEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class SaturationEffect
    {
        private SaturationEffect()
        {
        }
    }
}
