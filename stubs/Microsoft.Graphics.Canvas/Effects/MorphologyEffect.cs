// Win2D stand-in (renderer not rebuilt): MorphologyEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class MorphologyEffect
    {
        private MorphologyEffect()
        {
        }
    }
}
