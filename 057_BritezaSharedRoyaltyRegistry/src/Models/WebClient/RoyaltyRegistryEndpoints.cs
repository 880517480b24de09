using Briteza.Shared.RoyaltyRegistry.Models;

namespace Briteza.Shared.RoyaltyRegistry.Models.WebClient
{
    /// <summary>
    ///     Royalty registry service endpoints
    /// </summary>
    internal static class RoyaltyRegistryEndpoints
    {
        /// <summary>
        ///     Gets the base address for a specified environment.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns>The base address for Royalty Registry API</returns>
        internal static string GetBaseAddress(TargetEnvironment environment) =>
            environment switch
            {
                TargetEnvironment.Preview => "https://api.preview.royalty-registry.example/",
                TargetEnvironment.Test => "https://api.test.royalty-registry.example/",
                TargetEnvironment.Production => "https://api.prod.royalty-registry.example/",
                _ => GetBaseAddress(TargetEnvironment.Production)
            };

        /// <summary>
        ///     Gets the internal signature Key based on the environment.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns>The internal signature Key for Royalty Registry API</returns>
        internal static string GetSecretKey(TargetEnvironment environment) =>
            environment == TargetEnvironment.Production
                ? "<PRODUCTION_SIGNATURE_KEY>"
                : "<NON_PRODUCTION_SIGNATURE_KEY>";

        /// <summary>
        /// This relative path is resolved against the HttpClient base address. Each base address
        /// ends with "/", so the result is base plus "events". Without the slash, the base's last
        /// path segment would be replaced.
        /// </summary>
        internal static readonly string Event = "events";
    }
}
