namespace Briteza.Shared.RoyaltyRegistry.Models.Constants
{
    /// <summary>
    /// Operating system names converted to constants for communication with Royalty Registry.
    /// </summary>
    internal static class OperatingSystemConstants
    {
        private const string Ios = "ios";
        private const string Windows = "windows";
        private const string Unknown = "unknown";

        /// <summary>
        /// Get the constant representation based on the OperatingSystemType.
        /// </summary>
        /// <param name="type">BRITEZA operating system type.</param>
        /// <returns>Royalty registry Os Constant.</returns>
        internal static string GetConstant(OperatingSystemType type)
        {
            // Values outside the two known members, such as a cast integer, map to "unknown"
            // instead of throwing. The lower-case strings are the wire values.
            return type switch
            {
                OperatingSystemType.Windows => Windows,
                OperatingSystemType.iOS => Ios,
                _ => Unknown
            };
        }
    }
}
