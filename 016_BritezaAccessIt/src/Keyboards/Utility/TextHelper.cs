/*
 * Yields the text's Unicode codepoints in order, joining each surrogate pair into one value.
 */
using Briteza.AccessIt;

namespace Briteza.AccessIt.Keyboards.Utility;

internal class TextHelper
{
    public static IEnumerable<int> GetCodePoints(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            // Char.ConvertToUtf32 throws ArgumentException on an unpaired surrogate.
            var codepoint = Char.ConvertToUtf32(text, i);

            // A value above 0xFFFF came from two chars, so the extra increment skips the low
            // surrogate.
            if (codepoint > 0xFFFF) {
                i++;
            }
            yield return codepoint;
        }
    }
}
