// Win2D stand-in (renderer not rebuilt): HighlightsAndShadowsEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class HighlightsAndShadowsEffect
    {
        private HighlightsAndShadowsEffect()
        {
        }
    }
}
