namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// Tells of a store transaction (completed, or in progress) for an app store product.
    /// </summary>
    public delegate void OnSnapAppStoreTransactionEvent(SnapAppStoreProductType product, bool isRestore);
}
