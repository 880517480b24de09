// Win2D stand-in (renderer not rebuilt): EffectTransferTable3D.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class EffectTransferTable3D
    {
        private EffectTransferTable3D()
        {
        }
    }
}
