/*
 * Contract for turning a whole string into a sequence of keyboard events, given a keyboard helper.
 */
using System.Collections.Generic;

namespace Briteza.AccessIt.Keyboards
{
    public interface IKeyboardLayout
    {
        IEnumerable<KeyboardEvent> GetKeyboardEvents(string text, IKeyboardHelper helper);
    }
}
