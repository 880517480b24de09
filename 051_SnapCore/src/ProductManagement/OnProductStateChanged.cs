namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// Tells that a product became enabled or disabled.
    /// </summary>
    public delegate void OnProductStateChanged(ProductInfo productInfo);
}
