namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// The products sold in the app store; each maps to a store product id (SnapModel) and to the
    /// Snap products it enables (SnapAppStoreProductSource). SnapModel knows no store id for the
    /// members from Unlock on, so the store refuses them.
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
        PremiumUnlimitedSymbol,
        MetacomPageSet,
        CoreFirstPageSet,
        UKFill,
        USOri
    }
}
