/*
 * Sends every codepoint of the text, plain ASCII included, through the helper's
 * GetKeystrokesForUnicode and appends the returned events in text order, with no layout table.
 */
using Briteza.AccessIt.Keyboards.Utility;

namespace Briteza.AccessIt.Keyboards.Layouts;
internal class UnspecifiedLayout : IKeyboardLayout
{
    public IEnumerable<KeyboardEvent> GetKeyboardEvents(
        string text, IKeyboardHelper helper)
    {
        var events = new List<KeyboardEvent>();

        foreach(var codepoint in TextHelper.GetCodePoints(text)) {
            events.AddRange(helper.GetKeystrokesForUnicode(codepoint));
        }

        return events;
    }
}
