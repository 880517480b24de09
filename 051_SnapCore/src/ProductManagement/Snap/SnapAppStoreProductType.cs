namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// The products sold in the app store; each maps to a store product id (SnapModel) and to the
    /// Snap products it enables (SnapAppStoreProductSource). SnapModel gives no store id (null)
    /// for the members from Unlock on, which no store sells here: SnapAppStore leaves them out of
    /// its lookups.
    /// </summary>
    public enum SnapAppStoreProductType
    {
        Unknown,
        SpeakingPerpetual,
        MetacomPerpetual,
        WelderiaPerpetual,
        NuancePerpetual,
        PODDPerpetual,
        GatewayPerpetual,
        WidgitPerpetual,
        TheVoiceKeeperPerpetual,
        SpeechSubscriptionMonthly,
        PODDSubscriptionMonthly,
        GatewaySubscriptionMonthly,
        MetacomSubscriptionMonthly,
        Unlock,
        PageSetSubscription,
        Premium15000Symbols,
        PremiumUnlimitedSymbol
    }
}
