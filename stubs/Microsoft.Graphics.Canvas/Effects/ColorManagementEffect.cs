// Win2D stand-in (renderer not rebuilt): ColorManagementEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ColorManagementEffect
    {
        private ColorManagementEffect()
        {
        }
    }
}
