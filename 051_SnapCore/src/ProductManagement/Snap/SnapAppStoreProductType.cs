namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// The products sold in the app store; each maps to a store product id (SnapModel) and to the
    /// Snap products it enables (SnapAppStoreProductSource).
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
        MetacomSubscriptionMonthly
    }
}
