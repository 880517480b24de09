// Win2D stand-in (renderer not rebuilt): an effect that composites its sources; it only keeps its settings.
using System.Collections.Generic;
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class CompositeEffect : IGraphicsEffect
    {
        public string Name { get; set; }

        public CanvasComposite Mode { get; set; }

        public IList<IGraphicsEffectSource> Sources { get; } = new List<IGraphicsEffectSource>();
    }
}
