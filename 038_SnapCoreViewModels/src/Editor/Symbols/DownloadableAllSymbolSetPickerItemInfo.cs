/*
 * A picker item that passes each download request to a callback supplied by the caller, with the
 * item itself as the argument, instead of starting a download. The callback can start the real
 * download through DownloadSymbolSet. When the install finishes, the item goes back to
 * available-for-download and still queues an installed notification.
 */
using System;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
// ReSharper disable MemberCanBePrivate.Global

namespace Snap.Core.ViewModels.Editor.Symbols;

public class DownloadableAllSymbolSetPickerItemInfo : DownloadableSymbolSetPickerItemInfo
{
    private Action<DownloadableSymbolSetPickerItemInfo> _action;

    public DownloadableAllSymbolSetPickerItemInfo(IDownloadableItemInfo symbolSetInfo, Action<DownloadableSymbolSetPickerItemInfo> action)
        : base(symbolSetInfo) => _action = action;

    public DownloadableAllSymbolSetPickerItemInfo(IInstallToken installToken, Action<DownloadableSymbolSetPickerItemInfo> action)
        : base(installToken) => _action = action;

    /// <summary>
    /// Calls the base implementation directly, which skips the override below, so the real download
    /// starts.
    /// </summary>
    public void DownloadSymbolSet()
    {
        base.OnDownloadSymbolSet();
    }

    public override void OnDownloadSymbolSet(OnInstallStateChangedHandler extraInstallEndedHandler = null, bool showNotification = true)
    {
        _action?.Invoke(this);
    }

    protected override void SetInstalledState()
    {
        // Resets to available-for-download instead of installed, so the item stays downloadable.
        // The base bookkeeping is skipped, and the notification below is queued whatever
        // showNotification was passed.
        OnInstallStateChanged(null, InstallState.AvailableForDownload);

        if (SymbolSetInfo == null)
        {
            return;
        }

        var notificationMessage = string.Format(Locale.Strings.InstalledSymbolSetNotification, SymbolSetInfo.DisplayName);
        CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(notificationMessage));
    }
}
