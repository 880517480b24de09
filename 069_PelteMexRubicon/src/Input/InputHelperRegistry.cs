/*
 * Creates one InputHelper and registers that same instance as both the screen-model helper and the
 * hotkey helper.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    internal static class InputHelperRegistry
    {
        public static void Register()
        {
            InputHelper helper = new InputHelper();
            ScreenModelHelperFactory.RegisterHelper(helper);
            HotkeyHelperFactory.RegisterHelper(helper);
        }
    }
}
