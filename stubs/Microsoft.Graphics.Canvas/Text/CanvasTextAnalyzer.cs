// Win2D stand-in (renderer not rebuilt): analyses a text for line-break facts.
using System.Linq;

namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasTextAnalyzer
    {
        private readonly string _text;

        public CanvasTextAnalyzer(string text, CanvasTextDirection textDirection)
        {
            _text = text ?? string.Empty;
        }

        /// <summary>
        /// One breakpoint per character, telling whether it is whitespace.
        /// </summary>
        public CanvasAnalyzedBreakpoint[] GetBreakpoints()
        {
            return _text.Select(c => new CanvasAnalyzedBreakpoint { IsWhitespace = char.IsWhiteSpace(c) }).ToArray();
        }
    }
}
