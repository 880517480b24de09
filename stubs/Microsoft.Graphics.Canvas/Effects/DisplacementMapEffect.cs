// Win2D stand-in (renderer not rebuilt): DisplacementMapEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class DisplacementMapEffect
    {
        private DisplacementMapEffect()
        {
        }
    }
}
