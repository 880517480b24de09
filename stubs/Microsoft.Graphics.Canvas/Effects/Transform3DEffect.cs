// Win2D stand-in (renderer not rebuilt): Transform3DEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class Transform3DEffect
    {
        private Transform3DEffect()
        {
        }
    }
}
