namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// The products (purchases, licences, bundled content) the program knows. Symbol libraries name
    /// theirs in ProductAssociation, which is parsed by name.
    /// </summary>
    public enum SnapProduct
    {
        Unknown,
        None,
        Speaking,
        Metacom,
        Welderia,
        Nuance,
        PODD,
        Gateway,
        Widgit,
        TheVoiceKeeper,
        Speech,
        SpeakingApp,
        Premium15000Symbols,
        PremiumUnlimitedSymbol,
        Attune,
        MetacomPageSet,
        CoreFirstPageSet,
        SPLink,
        Express,
        MultiPoint,
        Snap,
        TdVoice,
        AlanVoice,
        Unlock,
        UKFill,
        USOri
    }
}
