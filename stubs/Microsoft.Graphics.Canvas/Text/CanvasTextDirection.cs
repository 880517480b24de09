// Win2D stand-in (renderer not rebuilt): text reading directions.
namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasTextDirection
    {
        LeftToRightThenTopToBottom,
        RightToLeftThenTopToBottom,
        LeftToRight = LeftToRightThenTopToBottom,
        RightToLeft = RightToLeftThenTopToBottom
    }
}
