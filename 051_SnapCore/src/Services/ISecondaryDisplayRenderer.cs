/*
 * Splits a token sequence into text lines for a display size and font, and renders lines into a
 * byte array for a given size, color type, centering, text direction and colors.
 */
using Snap.Core.Common;
using Briteza.DataStructures;
using System.Collections.Generic;

namespace Snap.Core.Services
{
    public interface ISecondaryDisplayRenderer
    {
        int MaxDisplayLines { get; }
        List<string> GetTextLines(ISecondaryDisplayTokenSequence tokens, int displayW, int displayH, string fontFamily);
        byte[] Render(IReadOnlyList<string> textLines, int displayW, int displayH, SecondaryDisplayColorType colorType, bool centerSingleLine, string fontFamily, bool grammarIsRightToLeft, BritezaColor backgroundColor, BritezaColor foregroundColor);
    }
}
