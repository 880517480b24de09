/*
 * Converts text to keyboard events for a UK-style table. Each codepoint from 32 to 126 that the
 * table maps becomes one stroke of its mapped key, with left Shift combined in for capitals and
 * for the brace keys. Anything else, including control characters and all non-ASCII codepoints,
 * goes to the helper's GetKeystrokesForUnicode, so the helper decides how it is typed. The table
 * differs from the US one only in sending '"' (34) as the At event and '@' (64) as DoubleQuote.
 */
using System.Collections.ObjectModel;
using Briteza.AccessIt.Keyboards.Utility;

namespace Briteza.AccessIt.Keyboards.Layouts;
internal class UKQwertyLayout : IKeyboardLayout
{
    public IEnumerable<KeyboardEvent> GetKeyboardEvents(
        string text, IKeyboardHelper helper)
    {
        // Events stay in text order, and one non-ASCII codepoint may expand to several events from
        // the helper.
        var events = new List<KeyboardEvent>();

        // TextHelper yields a surrogate pair as one value above 0xFFFF, so such characters always
        // take the helper path.
        foreach (var codepoint in TextHelper.GetCodePoints(text)) {
            // The range test must come before the cast, because the byte cast keeps only the low
            // eight bits. Without it, 321 would cast to 65 and be typed as a capital A.
            if (codepoint > 31 && codepoint < 127 &&
                GetAscii((byte)codepoint) != null) {
                // The null-forgiving operator rests on the check above. Stroke is combined with
                // the mapped value, so 'A' (65) becomes A with LShift and Stroke.
                events.Add(GetAscii((byte)codepoint)! + KeyboardEvent.Stroke);
                continue;
            }
            // Reached for codepoints below 32 such as tab and newline, for 127 and above, and for
            // any ASCII value missing from the table.
            events.AddRange(helper.GetKeystrokesForUnicode(codepoint));
        }

        return events;
    }

    /// <summary>
    /// Returns null for a byte with no entry, which GetKeyboardEvents reads as a signal to fall
    /// back to the helper.
    /// </summary>
    private KeyboardEvent? GetAscii(byte ascii)
    {
        if(!AsciiMap.ContainsKey(ascii)){
            return null;
        }
        return AsciiMap[ascii];
    }

    private static Dictionary<byte, KeyboardEvent> _asciiMap;
    private static ReadOnlyDictionary<byte, KeyboardEvent> _readOnlyAsciiMap;
    /// <summary>
    /// Built lazily on the first read and shared by every instance of the layout.
    /// </summary>
    private static ReadOnlyDictionary<byte, KeyboardEvent> AsciiMap {
        get
        {
            if(_asciiMap == null) {
                // Letters use one key per pair: lowercase is the bare key and uppercase adds
                // LShift. Likewise '[' and ']' use LBrace and RBrace bare, while '{' and '}' add
                // LShift to the same keys.
                _asciiMap = new Dictionary<byte, KeyboardEvent> {
                    { 32,  KeyboardEvent.Space },
                    { 33,  KeyboardEvent.Exclamation },
                    { 34,  KeyboardEvent.At },
                    { 35,  KeyboardEvent.Number },
                    { 36,  KeyboardEvent.Dollar },
                    { 37,  KeyboardEvent.Percent },
                    { 38,  KeyboardEvent.Ampersand },
                    { 39,  KeyboardEvent.SingleQuote },
                    { 40,  KeyboardEvent.LParenthesis },
                    { 41,  KeyboardEvent.RParenthesis },
                    { 42,  KeyboardEvent.Asterisk },
                    { 43,  KeyboardEvent.Plus },
                    { 44,  KeyboardEvent.Comma },
                    { 45,  KeyboardEvent.Dash },
                    { 46,  KeyboardEvent.Period },
                    { 47,  KeyboardEvent.ForwardSlash },
                    { 48,  KeyboardEvent.Zero },
                    { 49,  KeyboardEvent.One },
                    { 50,  KeyboardEvent.Two },
                    { 51,  KeyboardEvent.Three },
                    { 52,  KeyboardEvent.Four },
                    { 53,  KeyboardEvent.Five },
                    { 54,  KeyboardEvent.Six },
                    { 55,  KeyboardEvent.Seven },
                    { 56,  KeyboardEvent.Eight },
                    { 57,  KeyboardEvent.Nine },
                    { 58,  KeyboardEvent.Colon },
                    { 59,  KeyboardEvent.Semicolon },
                    { 60,  KeyboardEvent.LessThan },
                    { 61,  KeyboardEvent.Equalz },
                    { 62,  KeyboardEvent.GreaterThan },
                    { 63,  KeyboardEvent.QuestionMark },
                    { 64,  KeyboardEvent.DoubleQuote },
                    { 65,  KeyboardEvent.A + KeyboardEvent.LShift },
                    { 66,  KeyboardEvent.B + KeyboardEvent.LShift },
                    { 67,  KeyboardEvent.C + KeyboardEvent.LShift },
                    { 68,  KeyboardEvent.D + KeyboardEvent.LShift },
                    { 69,  KeyboardEvent.E + KeyboardEvent.LShift },
                    { 70,  KeyboardEvent.F + KeyboardEvent.LShift },
                    { 71,  KeyboardEvent.G + KeyboardEvent.LShift },
                    { 72,  KeyboardEvent.H + KeyboardEvent.LShift },
                    { 73,  KeyboardEvent.I + KeyboardEvent.LShift },
                    { 74,  KeyboardEvent.J + KeyboardEvent.LShift },
                    { 75,  KeyboardEvent.K + KeyboardEvent.LShift },
                    { 76,  KeyboardEvent.L + KeyboardEvent.LShift },
                    { 77,  KeyboardEvent.M + KeyboardEvent.LShift },
                    { 78,  KeyboardEvent.N + KeyboardEvent.LShift },
                    { 79,  KeyboardEvent.O + KeyboardEvent.LShift },
                    { 80,  KeyboardEvent.P + KeyboardEvent.LShift },
                    { 81,  KeyboardEvent.Q + KeyboardEvent.LShift },
                    { 82,  KeyboardEvent.R + KeyboardEvent.LShift },
                    { 83,  KeyboardEvent.S + KeyboardEvent.LShift },
                    { 84,  KeyboardEvent.T + KeyboardEvent.LShift },
                    { 85,  KeyboardEvent.U + KeyboardEvent.LShift },
                    { 86,  KeyboardEvent.V + KeyboardEvent.LShift },
                    { 87,  KeyboardEvent.W + KeyboardEvent.LShift },
                    { 88,  KeyboardEvent.X + KeyboardEvent.LShift },
                    { 89,  KeyboardEvent.Y + KeyboardEvent.LShift },
                    { 90,  KeyboardEvent.Z + KeyboardEvent.LShift },
                    { 91,  KeyboardEvent.LBrace },
                    { 92,  KeyboardEvent.Backslash },
                    { 93,  KeyboardEvent.RBrace },
                    { 94,  KeyboardEvent.Caret },
                    { 95,  KeyboardEvent.Underscore },
                    { 96,  KeyboardEvent.Grave },
                    { 97,  KeyboardEvent.A },
                    { 98,  KeyboardEvent.B },
                    { 99,  KeyboardEvent.C },
                    { 100, KeyboardEvent.D },
                    { 101, KeyboardEvent.E },
                    { 102, KeyboardEvent.F },
                    { 103, KeyboardEvent.G },
                    { 104, KeyboardEvent.H },
                    { 105, KeyboardEvent.I },
                    { 106, KeyboardEvent.J },
                    { 107, KeyboardEvent.K },
                    { 108, KeyboardEvent.L },
                    { 109, KeyboardEvent.M },
                    { 110, KeyboardEvent.N },
                    { 111, KeyboardEvent.O },
                    { 112, KeyboardEvent.P },
                    { 113, KeyboardEvent.Q },
                    { 114, KeyboardEvent.R },
                    { 115, KeyboardEvent.S },
                    { 116, KeyboardEvent.T },
                    { 117, KeyboardEvent.U },
                    { 118, KeyboardEvent.V },
                    { 119, KeyboardEvent.W },
                    { 120, KeyboardEvent.X },
                    { 121, KeyboardEvent.Y },
                    { 122, KeyboardEvent.Z },
                    { 123, KeyboardEvent.LBrace + KeyboardEvent.LShift },
                    { 124, KeyboardEvent.VBar },
                    { 125, KeyboardEvent.RBrace + KeyboardEvent.LShift },
                    { 126, KeyboardEvent.Tilde },
                };
                // The wrapper is a view over _asciiMap, so that dictionary must stay unchanged
                // once wrapped.
                _readOnlyAsciiMap = new ReadOnlyDictionary
                    <byte, KeyboardEvent>(_asciiMap);
            }
            return _readOnlyAsciiMap;
        }
    }
}
