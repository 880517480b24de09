namespace Briteza.Shared.RoyaltyRegistry.Models
{
    /// <summary>
    /// Target environment.
    /// </summary>
    public enum TargetEnvironment
    {
        /// <summary>
        /// Preview.
        /// </summary>
        Preview,
        /// <summary>
        /// Test.
        /// </summary>
        Test,
        /// <summary>
        /// Production.
        /// </summary>
        Production
    }
}
