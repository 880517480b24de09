// Win2D stand-in (renderer not rebuilt): ScaleEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ScaleEffect
    {
        private ScaleEffect()
        {
        }
    }
}
