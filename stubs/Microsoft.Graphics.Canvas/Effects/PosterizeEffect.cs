// Win2D stand-in (renderer not rebuilt): PosterizeEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class PosterizeEffect
    {
        private PosterizeEffect()
        {
        }
    }
}
