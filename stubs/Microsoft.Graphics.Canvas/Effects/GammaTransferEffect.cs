// Win2D stand-in (renderer not rebuilt): GammaTransferEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class GammaTransferEffect
    {
        private GammaTransferEffect()
        {
        }
    }
}
