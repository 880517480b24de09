// Win2D stand-in (renderer not rebuilt): TemperatureAndTintEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class TemperatureAndTintEffect
    {
        private TemperatureAndTintEffect()
        {
        }
    }
}
