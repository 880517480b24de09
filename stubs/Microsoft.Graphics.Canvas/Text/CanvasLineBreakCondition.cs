// Win2D stand-in (renderer not rebuilt): line break conditions around an inline object.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasLineBreakCondition
    {
        Neutral,
        CanBreak,
        MayNotBreak,
        MustBreak
    }
}
