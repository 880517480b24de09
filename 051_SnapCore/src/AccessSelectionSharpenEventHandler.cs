namespace Snap.Core
{
    /// <summary>
    /// Raised when an accessibility selection is sharpened, so the view can flash the item's
    /// highlight in the given color.
    /// </summary>
    public delegate void AccessSelectionSharpenEventHandler(object sender, AccessSelectionSharpenEventArgs e);
}
