// Win2D stand-in (renderer not rebuilt): EmbossEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class EmbossEffect
    {
        private EmbossEffect()
        {
        }
    }
}
