// Win2D stand-in (renderer not rebuilt): PixelShaderEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class PixelShaderEffect
    {
        private PixelShaderEffect()
        {
        }
    }
}
