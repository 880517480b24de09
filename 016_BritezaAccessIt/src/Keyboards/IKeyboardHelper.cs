/*
 * Contract for preparing a device's keyboard state and turning one Unicode codepoint into keyboard
 * events.
 */
using System.Collections;
using System.Collections.Generic;

namespace Briteza.AccessIt.Keyboards
{
    public interface IKeyboardHelper
    {
        void TryEnsureKeyboardState(IAccessItDevice device);
        IEnumerable<KeyboardEvent> GetKeystrokesForUnicode(int codepoint);
    }
}
