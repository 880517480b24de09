using System;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// What the sync badge on the top bar shows. The flags combine, so changes-available and an
    /// error can show together; None shows no badge.
    /// </summary>
    [Flags]
    public enum BadgeAlertStatus
    {
        None = 0,
        SyncChangesAvailable = 1,
        SyncErrorPresent = 2
    }
}
