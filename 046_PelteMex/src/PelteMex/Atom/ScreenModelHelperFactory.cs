namespace PelteMex.Atom
{
    /// <summary>
    /// Create Helpers for AtomCore.
    /// </summary>
    public static class ScreenModelHelperFactory
    {
        static IScreenModelHelper _Helper = null;

        public static void RegisterHelper(IScreenModelHelper helper)
        {
            _Helper = helper;
        }

        /// <summary>
        /// Create a ScreenModelHelper.
        /// </summary>
        public static IScreenModelHelper Create()
        {
            // Returns the last registered helper itself, not a new one; null until RegisterHelper
            // is called.
            return _Helper;
        }
    }
}
