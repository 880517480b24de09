// Win2D stand-in (renderer not rebuilt): DirectionalBlurEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class DirectionalBlurEffect
    {
        private DirectionalBlurEffect()
        {
        }
    }
}
