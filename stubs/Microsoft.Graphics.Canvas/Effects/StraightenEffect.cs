// Win2D stand-in (renderer not rebuilt): StraightenEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class StraightenEffect
    {
        private StraightenEffect()
        {
        }
    }
}
