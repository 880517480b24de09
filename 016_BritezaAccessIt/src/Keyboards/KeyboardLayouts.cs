using Briteza.AccessIt.Keyboards.Layouts;

namespace Briteza.AccessIt.Keyboards;

/// <summary>
/// Provides a default keyboard layout which is the fallback layout in the
/// event there is no specific default for the users OS.
/// </summary>
public static class KeyboardLayouts
{
    /// <summary>
    /// Each property returns a new instance. Default sends every character, ASCII included, through
    /// the helper, so "A" becomes Alt, 0, 6, 5.
    /// </summary>
    public static IKeyboardLayout Default => new UnspecifiedLayout();
    public static IKeyboardLayout USQwerty => new USQwertyLayout();
    public static IKeyboardLayout UKQwerty => new UKQwertyLayout();
}
