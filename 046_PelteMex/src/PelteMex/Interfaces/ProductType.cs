namespace PelteMex.Interfaces
{
    /// <summary>
    /// The product the engine runs in. The data manager treats the two players alike, and the
    /// RubiconFA product has no template cache.
    /// </summary>
    public enum ProductType
    {
        RubiconPro,
        RubiconFA,
        RubiconPlayer,
        AtlasPlayer,
        VisualAtlas
    }
}
