// Win2D stand-in (renderer not rebuilt): an effect that inverts colours; it only keeps its settings.
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class InvertEffect : IGraphicsEffect
    {
        public string Name { get; set; }

        public bool CacheOutput { get; set; }

        public IGraphicsEffectSource Source { get; set; }
    }
}
