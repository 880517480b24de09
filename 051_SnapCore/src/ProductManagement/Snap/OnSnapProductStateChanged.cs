namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// Tells that a Snap product became enabled or disabled.
    /// </summary>
    public delegate void OnSnapProductStateChanged(SnapProductInfo productInfo);
}
