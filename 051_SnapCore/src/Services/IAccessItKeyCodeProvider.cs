using System.Collections.Generic;
using System.Globalization;
using Briteza.AccessIt;

namespace Snap.Core.Services
{
    /// <summary>
    /// Maps between text and the key codes an AccessIt device sends, for a keyboard culture.
    /// </summary>
    public interface IAccessItKeyCodeProvider
    {
        bool TryGetTextForKeyCodesWithCulture(byte[] keyCodes, CultureInfo culture, out string text);

        bool TryGetKeyCodesForTextWithCulture(string text, CultureInfo culture, out byte[] keyCodes);

        bool TryGetTextForKeyCodes(byte[] keyCodes, out string text);

        IEnumerable<KeyboardEvent> GetKeyCodeEvents();
    }
}
