// Win2D stand-in (renderer not rebuilt): DiscreteTransferEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class DiscreteTransferEffect
    {
        private DiscreteTransferEffect()
        {
        }
    }
}
