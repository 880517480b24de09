// Win2D stand-in (renderer not rebuilt): Transform2DEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class Transform2DEffect
    {
        private Transform2DEffect()
        {
        }
    }
}
