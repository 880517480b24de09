// Win2D stand-in (renderer not rebuilt): an effect that adds two images by weights; it only keeps its settings.
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ArithmeticCompositeEffect : IGraphicsEffect
    {
        public string Name { get; set; }

        public float MultiplyAmount { get; set; }

        public float Source1Amount { get; set; }

        public float Source2Amount { get; set; }

        public IGraphicsEffectSource Source1 { get; set; }

        public IGraphicsEffectSource Source2 { get; set; }
    }
}
