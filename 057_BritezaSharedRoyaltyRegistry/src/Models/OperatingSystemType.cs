namespace Briteza.Shared.RoyaltyRegistry.Models
{
    /// <summary>
    /// Operating system enumerator.
    /// </summary>
    public enum OperatingSystemType
    {
        /// <summary>
        ///  Windows = 0
        /// </summary>
        Windows,

        /// <summary>
        /// iOS = 1
        /// </summary>
        iOS,

        Android
    }
}
