namespace PelteMex.Atom
{
    /// <summary>
    /// Create Helpers for AtomCore.
    /// </summary>
    public static class ScanningHelperFactory
    {
        static IScanningHelper _Helper = null;

        public static void RegisterHelper(IScanningHelper helper)
        {
            _Helper = helper;
        }

        /// <summary>
        /// Create a ScanningHelper.
        /// </summary>
        public static IScanningHelper Create()
        {
            // Returns the last registered helper itself, not a new one; null until RegisterHelper
            // is called.
            return _Helper;
        }
    }
}
