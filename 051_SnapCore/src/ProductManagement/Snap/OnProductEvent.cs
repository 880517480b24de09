namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// Tells of a Snap product, e.g. one the user tried while it is not enabled.
    /// </summary>
    public delegate void OnProductEvent(SnapProduct product);
}
