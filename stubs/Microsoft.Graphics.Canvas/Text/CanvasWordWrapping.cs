// Win2D stand-in (renderer not rebuilt): text wrapping modes.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasWordWrapping
    {
        Wrap,
        NoWrap,
        EmergencyBreak,
        WholeWord,
        Character
    }
}
