/*
 * Maps character offsets in escaped SSML back to offsets in the unescaped text by counting the
 * characters that the five XML entities add. Scanning resumes where the previous call stopped. One
 * instance must therefore serve one string, and its offsets must be asked for in nondecreasing
 * order.
 */
namespace Briteza.Tts.MicrosoftNeural.Internal;

internal sealed class SsmlEscapeOffsetCalculator
{
    private readonly string _escapedSsml;

    /// <summary>
    /// Running total of surplus characters from the entities passed so far; "&amp;amp;" adds 4.
    /// </summary>
    private int _escapeDeltaTotal;
    /// <summary>
    /// Position reached in the escaped string; it only moves forward.
    /// </summary>
    private int _scanIndex;

    public SsmlEscapeOffsetCalculator(string escapedSsml)
    {
        _escapedSsml = escapedSsml;
    }

    /// <summary>
    /// A '&amp;' that starts none of the known entities is counted as a single plain character.
    /// </summary>
    public int CalculateUnescapedOffset(int escapedOffset)
    {
        while (_scanIndex < escapedOffset)
        {
            if (_escapedSsml[_scanIndex] == '&' &&
                (TryAdvanceEscapeSequence(SsmlHelper.lt) ||
                 TryAdvanceEscapeSequence(SsmlHelper.gt) ||
                 TryAdvanceEscapeSequence(SsmlHelper.amp) ||
                 TryAdvanceEscapeSequence(SsmlHelper.quot) ||
                 TryAdvanceEscapeSequence(SsmlHelper.apos)))
            {
                continue;
            }

            _scanIndex++;
        }

        // In "a&lt;b", offset 5 (the b) gives 5 - 3 = 2.
        return escapedOffset - _escapeDeltaTotal;
    }

    private bool TryAdvanceEscapeSequence(string escapeSequence)
    {
        if (TryMatchEscapeSequence(_escapedSsml, _scanIndex, escapeSequence))
        {
            _scanIndex += escapeSequence.Length;
            // An entity stands for one character, so its length minus one is surplus: "&quot;"
            // adds 5.
            _escapeDeltaTotal += escapeSequence.Length - 1;
            return true;
        }

        return false;
    }

    private static bool TryMatchEscapeSequence(string text, int index, string escapeSequence)
    {
        // Guards against reading past the end when an entity is cut off at the string's end.
        if (index + escapeSequence.Length > text.Length)
        {
            return false;
        }

        for (var offset = 0; offset < escapeSequence.Length; offset++)
        {
            if (text[index + offset] != escapeSequence[offset])
            {
                return false;
            }
        }

        return true;
    }
}
