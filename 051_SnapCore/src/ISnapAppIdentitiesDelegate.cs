namespace Snap.Core
{
    /// <summary>
    /// The identities of the installed app edition (its store and online account ids), which the
    /// app's entry point supplies.
    /// </summary>
    public interface ISnapAppIdentitiesDelegate
    {
        /// <summary>
        /// The app's name towards the online account service.
        /// </summary>
        string QuadaDorAppName { get; }

        string ApplicationId { get; }

        /// <summary>
        /// The app's page in the store, and the maker's page as a fallback.
        /// </summary>
        string AppStoreAppUrl { get; }

        string AppStoreDeveloperUrl { get; }

        string SpeakingUpgradePerpetualStoreProductId { get; }

        string WelderiaPerpetualStoreProductId { get; }

        string NuancePerpetualStoreProductId { get; }

        string PODDPerpetualStoreProductId { get; }

        string GatewayPerpetualStoreProductId { get; }

        string MetacomPerpetualStoreProductId { get; }

        string WidgitPerpetualStoreProductId { get; }

        string TheVoiceKeeperPerpetualStoreProductId { get; }

        string SpeakingUpgradeSubscriptionMonthlyStoreProductId { get; }

        string PODDSubscriptionMonthlyStoreProductId { get; }

        string GatewaySubscriptionMonthlyStoreProductId { get; }

        string MetacomSubscriptionMonthlyStoreProductId { get; }
    }
}
