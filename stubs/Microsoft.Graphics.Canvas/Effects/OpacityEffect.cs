// Win2D stand-in (renderer not rebuilt): OpacityEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class OpacityEffect
    {
        private OpacityEffect()
        {
        }
    }
}
