/*
 * Which sync operation is running; None is the zero default.
 */
namespace Snap.Core.ViewModels.Sync
{
    public enum SyncActionInProgress
    {
        None,
        FetchStatus,
        Sync,
        Restore,
        KingMe,
        Share
    }
}
