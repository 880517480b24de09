namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// Tells that a store transaction for an app store product failed.
    /// </summary>
    public delegate void OnSnapAppStoreTransactionFailed(SnapAppStoreProductType product, bool isRestore, bool errorHandled, string localizedError);
}
