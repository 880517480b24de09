namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Delegate raised when the sync engine reports a notification.
    /// </summary>
    /// <param name="sender">the object that generated the event</param>
    /// <param name="e">the event arguments</param>
    public delegate void SyncEngineEventHandler(object sender, SyncEngineEventArgs e);
}
