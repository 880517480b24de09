// Win2D stand-in (renderer not rebuilt): AtlasEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class AtlasEffect
    {
        private AtlasEffect()
        {
        }
    }
}
