namespace PelteMex.Atom
{
    /*
     * A factory to create a platform-specific gaze interaction helper.
     */
    public static class GazeInteractionHelperFactory
    {
        /// <summary>
        /// Holds the last registered helper. Create returns null until RegisterHelper is called,
        /// and a later registration replaces the earlier one for all later Create calls.
        /// </summary>
        private static IGazeInteractionHelper _Helper;

        public static void RegisterHelper(IGazeInteractionHelper helper)
        {
            _Helper = helper;
        }

        public static IGazeInteractionHelper Create()
        {
            // Should have been registered by the time the tablet creates it.
            // Test platform can choose to return null and replace with emulator
            // in the tests.
            return _Helper;
        }
    }

    /*
     * A factory to create a platform-specific hotkey helper.
     */
    public static class HotkeyHelperFactory
    {
        /// <summary>
        /// Same rule as the gaze factory: null until registered, and the last registration wins.
        /// </summary>
        private static IHotkeyHelper _Helper;

        public static void RegisterHelper(IHotkeyHelper helper)
        {
            _Helper = helper;
        }

        public static IHotkeyHelper Create()
        {
            return _Helper;
        }
    }
}
