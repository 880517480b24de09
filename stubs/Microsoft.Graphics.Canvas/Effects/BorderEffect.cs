// Win2D stand-in (renderer not rebuilt): an effect that extends an image past its edges; it only keeps its settings.
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class BorderEffect : IGraphicsEffect
    {
        public string Name { get; set; }

        public IGraphicsEffectSource Source { get; set; }

        public CanvasEdgeBehavior ExtendX { get; set; }

        public CanvasEdgeBehavior ExtendY { get; set; }
    }
}
