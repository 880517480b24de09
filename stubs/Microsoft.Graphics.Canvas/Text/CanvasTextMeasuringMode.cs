// Win2D stand-in (renderer not rebuilt): text measuring modes.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasTextMeasuringMode
    {
        Natural,
        GdiClassic,
        GdiNatural
    }
}
