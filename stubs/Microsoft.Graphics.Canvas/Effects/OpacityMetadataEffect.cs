// Win2D stand-in (renderer not rebuilt): OpacityMetadataEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class OpacityMetadataEffect
    {
        private OpacityMetadataEffect()
        {
        }
    }
}
