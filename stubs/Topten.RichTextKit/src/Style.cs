// Replacement of Topten.RichTextKit written for this build: the font, size, colour and direction of a text run.
using SkiaSharp;

namespace Topten.RichTextKit
{
    public class Style
    {
        public string FontFamily { get; set; } = "Arial";

        public float FontSize { get; set; } = 16;

        public SKColor TextColor { get; set; } = SKColors.Black;

        public TextDirection TextDirection { get; set; } = TextDirection.Auto;
    }
}
