// Win2D stand-in (renderer not rebuilt): an effect that is one colour; it only keeps its settings.
using Windows.Graphics.Effects;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ColorSourceEffect : IGraphicsEffect
    {
        public string Name { get; set; }

        public Color Color { get; set; }
    }
}
