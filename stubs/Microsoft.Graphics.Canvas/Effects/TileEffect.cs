// Win2D stand-in (renderer not rebuilt): TileEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class TileEffect
    {
        private TileEffect()
        {
        }
    }
}
