/*
 * Checks the keystrokes Converter builds from text, comparing each sequence as the strings
 * Describe makes. Characters in a layout's table come out as single table strokes, with Shift
 * added where needed. Anything else becomes an Alt code, built by AltCode, of its code point or of
 * a mapped number. GetKeyboardEvents without a layout types even ASCII that way.
 */
using System.Collections.Generic;
using System.Linq;
using Briteza.AccessIt;
using Briteza.AccessIt.Windows.Net;
using Xunit;

namespace Program.Tests.AccessItWindows
{
    /// <summary>
    /// The keystrokes Converter makes from text: table keys per layout, Alt + keypad codes for the rest.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// Renders one event as its modifiers in two hex digits, its keys in brackets, then P for a
        /// press and R for a release, so a mismatch shows as readable text.
        /// </summary>
        private static string Describe(KeyboardEvent e) =>
            $"{e.Modifiers:x2}[{string.Join(",", e.Keys)}]{(e.HasPress ? "P" : "")}{(e.HasRelease ? "R" : "")}";

        private static string[] Describe(IEnumerable<KeyboardEvent> events) => events.Select(Describe).ToArray();

        /// <summary>
        /// Expected Alt-code sequence: left Alt pressed, keypad 0 stroked, each digit stroked, then
        /// Alt released; for é that is 0, 2, 3, 3 under Alt.
        /// </summary>
        private static string[] AltCode(params KeyboardEvent[] digits) =>
            Describe(new[] { KeyboardEvent.LAlt + KeyboardEvent.Press, KeyboardEvent.Keypad_0 + KeyboardEvent.Stroke }
                .Concat(digits.Select(d => d + KeyboardEvent.Stroke))
                .Append(KeyboardEvent.LAlt + KeyboardEvent.Release));

        [Fact]
        public void UsLayoutTypesAsciiAsTableStrokes()
        {
            var events = Converter.GetKeyboardEventsForLayout("Hi!", AccessItKeyboardLayout.US_Qwerty);

            Assert.Equal(Describe(new[]
            {
                KeyboardEvent.H + KeyboardEvent.LShift + KeyboardEvent.Stroke,
                KeyboardEvent.I + KeyboardEvent.Stroke,
                KeyboardEvent.Exclamation + KeyboardEvent.Stroke
            }), Describe(events));
        }

        /// <summary>
        /// Each row pairs a layout and text with the strokes expected, one per character and in the
        /// same order.
        /// </summary>
        public static TheoryData<AccessItKeyboardLayout, string, KeyboardEvent[]> TableStrokes => new()
        {
            // The layouts swap " and @.
            { AccessItKeyboardLayout.US_Qwerty, "\"@", new[] { KeyboardEvent.DoubleQuote + KeyboardEvent.Stroke, KeyboardEvent.At + KeyboardEvent.Stroke } },
            { AccessItKeyboardLayout.UK_Qwerty, "@\"", new[] { KeyboardEvent.DoubleQuote + KeyboardEvent.Stroke, KeyboardEvent.At + KeyboardEvent.Stroke } },
            // { is the [ key with Shift on both.
            { AccessItKeyboardLayout.US_Qwerty, "[{", new[] { KeyboardEvent.LBrace + KeyboardEvent.Stroke, KeyboardEvent.LBrace + KeyboardEvent.LShift + KeyboardEvent.Stroke } },
            { AccessItKeyboardLayout.UK_Qwerty, "[{", new[] { KeyboardEvent.LBrace + KeyboardEvent.Stroke, KeyboardEvent.LBrace + KeyboardEvent.LShift + KeyboardEvent.Stroke } },
        };

        [Theory]
        [MemberData(nameof(TableStrokes))]
        public void LayoutTableGivesEachCharacterItsKey(AccessItKeyboardLayout layout, string text, KeyboardEvent[] expected)
        {
            var events = Converter.GetKeyboardEventsForLayout(text, layout);

            Assert.Equal(Describe(expected), Describe(events));
        }

        [Fact]
        public void CharacterOutsideTheTableIsTypedAsAltCode()
        {
            // é is code point 233.
            var events = Converter.GetKeyboardEventsForLayout("é", AccessItKeyboardLayout.US_Qwerty);

            Assert.Equal(AltCode(KeyboardEvent.Keypad_2, KeyboardEvent.Keypad_3, KeyboardEvent.Keypad_3), Describe(events));
        }

        [Fact]
        public void MappedCodePointIsTypedAsItsAltCode()
        {
            // € (8364) is typed as Alt 0128.
            var events = Converter.GetKeyboardEventsForLayout("€", AccessItKeyboardLayout.UK_Qwerty);

            // 8364 itself is not typed: the Alt code is 0128, the number the character maps to.
            Assert.Equal(AltCode(KeyboardEvent.Keypad_1, KeyboardEvent.Keypad_2, KeyboardEvent.Keypad_8), Describe(events));
        }

        [Fact]
        public void SurrogatePairIsOneCodePoint()
        {
            // U+1F600 (128512) is two UTF-16 units but one Alt code.
            var events = Converter.GetKeyboardEventsForLayout("\U0001F600", AccessItKeyboardLayout.US_Qwerty);

            // One sequence for the whole pair, 0, 1, 2, 8, 5, 1, 2 under Alt, not one sequence per
            // UTF-16 unit.
            Assert.Equal(AltCode(KeyboardEvent.Keypad_1, KeyboardEvent.Keypad_2, KeyboardEvent.Keypad_8, KeyboardEvent.Keypad_5,
                KeyboardEvent.Keypad_1, KeyboardEvent.Keypad_2), Describe(events));
        }

        [Fact]
        public void DefaultLayoutTypesAsciiAsAltCode()
        {
            // With no layout given, A (code 65) becomes Alt with 0, 6, 5 rather than a table
            // stroke.
            var events = Converter.GetKeyboardEvents("A");

            Assert.Equal(AltCode(KeyboardEvent.Keypad_6, KeyboardEvent.Keypad_5), Describe(events));
        }
    }
}
