/*
 * Every read of Windows returns a new helper instance.
 */
using Briteza.AccessIt.Keyboards.Helpers;

namespace Briteza.AccessIt.Keyboards;

public static class KeyboardHelpers
{
    public static IKeyboardHelper Windows => new WindowsKeyboardHelper();
}
