namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// The products (purchases, licences, bundled content) the program knows. Symbol libraries name
    /// theirs in ProductAssociation, which is parsed by name. None, no product (what a page that
    /// requires none casts from 0), is Unknown's other name.
    /// </summary>
    public enum SnapProduct
    {
        Unknown,
        None = Unknown,
        Speaking = 2,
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
        SPLink,
        Express,
        MultiPoint,
        Snap,
        TdVoice,
        AlanVoice,
        Unlock
    }
}
