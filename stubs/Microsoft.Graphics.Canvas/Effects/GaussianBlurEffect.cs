// Win2D stand-in (renderer not rebuilt): a blur effect; it only keeps its settings.
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class GaussianBlurEffect : IGraphicsEffect
    {
        public string Name { get; set; }

        public float BlurAmount { get; set; }

        public EffectBorderMode BorderMode { get; set; }

        public IGraphicsEffectSource Source { get; set; }
    }
}
