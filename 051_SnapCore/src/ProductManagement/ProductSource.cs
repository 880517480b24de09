namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// Where a product's state comes from.
    /// </summary>
    public enum ProductSource
    {
        QuadaDor,
        AppStore,
        BritezaDevice,
        Locale
    }
}
