// Win2D stand-in (renderer not rebuilt): the size of one laid-out line.
namespace Microsoft.Graphics.Canvas.Text
{
    public struct CanvasLineMetrics
    {
        public int CharacterCount;
        public int TrailingWhitespaceCount;
        public float Height;
        public float Baseline;
    }
}
