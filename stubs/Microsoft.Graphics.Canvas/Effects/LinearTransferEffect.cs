// Win2D stand-in (renderer not rebuilt): LinearTransferEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class LinearTransferEffect
    {
        private LinearTransferEffect()
        {
        }
    }
}
