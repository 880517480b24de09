// Win2D stand-in (renderer not rebuilt): AlphaMaskEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class AlphaMaskEffect
    {
        private AlphaMaskEffect()
        {
        }
    }
}
