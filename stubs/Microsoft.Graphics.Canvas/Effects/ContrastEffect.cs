// Win2D stand-in (renderer not rebuilt): ContrastEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ContrastEffect
    {
        private ContrastEffect()
        {
        }
    }
}
