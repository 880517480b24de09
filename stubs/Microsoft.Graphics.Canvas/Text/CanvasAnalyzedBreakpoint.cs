// Win2D stand-in (renderer not rebuilt): line-break facts about one character.
namespace Microsoft.Graphics.Canvas.Text
{
    public struct CanvasAnalyzedBreakpoint
    {
        public bool IsWhitespace;
    }
}
