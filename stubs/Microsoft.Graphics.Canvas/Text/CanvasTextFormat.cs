// Win2D stand-in (renderer not rebuilt): the font and paragraph settings of a text layout.
using System;
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasTextFormat : IDisposable
    {
        public string FontFamily { get; set; } = "Segoe UI";

        public float FontSize { get; set; } = 20f;

        public FontStyle FontStyle { get; set; } = FontStyle.Normal;

        public FontWeight FontWeight { get; set; } = new FontWeight { Weight = 400 };

        public CanvasHorizontalAlignment HorizontalAlignment { get; set; }

        public CanvasVerticalAlignment VerticalAlignment { get; set; }

        public CanvasWordWrapping WordWrapping { get; set; }

        public void Dispose()
        {
        }
    }
}
