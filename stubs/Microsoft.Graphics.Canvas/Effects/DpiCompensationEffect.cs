// Win2D stand-in (renderer not rebuilt): DpiCompensationEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class DpiCompensationEffect
    {
        private DpiCompensationEffect()
        {
        }
    }
}
