namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate raised when the editing context is about to change.
    /// </summary>
    /// <param name="sender">the object that generated the event</param>
    /// <param name="args">the change arguments</param>
    public delegate void OnEditingContextAboutToChange(object sender, EditingContextChangeArgs args);
}
