// Win2D stand-in (renderer not rebuilt): BlendEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class BlendEffect
    {
        private BlendEffect()
        {
        }
    }
}
