/*
 * A bindable picker entry for a downloadable symbol set, whose progress, status texts and
 * download/cancel commands follow an install token. The token comes either from an existing
 * install passed to the constructor or from OnDownloadSymbolSet, which starts a new download. Both
 * paths subscribe to the token's state changes, its completion and its download percentage. Token
 * callbacks are sent to the main thread, where UpdateInstallState stores the state, picks the
 * texts for that state and refreshes the can-execute of both commands. On completion or disposal
 * the subscriptions are released and the token is dropped.
 */
using System;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Strings = Snap.Core.Locale.Strings;
using StringExtensions = Snap.Core.Utilities.StringExtensions;
// ReSharper disable MemberCanBePrivate.Global

namespace Snap.Core.ViewModels.Editor.Symbols;

[AddINotifyPropertyChangedInterface]
public class DownloadableSymbolSetPickerItemInfo : SymbolSetPickerItemInfoBase
{
    private readonly ILogger _logger = null!;
    private readonly CommandDictionary _commands = new();

    /// <summary>
    /// Handle for the DownloadPercentage listener; it is disposed on install completion or on
    /// Dispose.
    /// </summary>
    private IDisposable? _downloadProgressSubscription;
    /// <summary>
    /// When false, the next Installed transition skips its notification; SetInstalledState and
    /// SetFailedState set it back to true.
    /// </summary>
    private bool _showNotification = true;
    /// <summary>
    /// Called on Failed or Installed, before the UI update, on the thread that reported the change.
    /// </summary>
    private OnInstallStateChangedHandler? _extraInstallEndedHandler;
    /// <summary>
    /// Null until a download starts or a token is passed in, and null again after InstallCompleted
    /// or Dispose.
    /// </summary>
    private IInstallToken? _installToken;

    public DownloadableSymbolSetPickerItemInfo(IDownloadableItemInfo symbolSetInfo)
    {
        _logger = CoreIoc.Provider.Resolve<ILogger<DownloadableSymbolSetPickerItemInfo>>();

        _ = CoreIoc.Provider.Resolve<IResourceService>();
        SymbolSetInfo = symbolSetInfo as DownloadableSymbolSetInfo;
        // Only a DownloadableSymbolSetInfo is accepted; any other implementation, or null, throws,
        // so SymbolSetInfo is non-null in every constructed instance.
        if (SymbolSetInfo == null)
        {
            throw new NotImplementedException($"Error: attempting to create a {typeof(DownloadableSymbolSetPickerItemInfo)} with an {typeof(IDownloadableItemInfo)} object of type other than {typeof(DownloadableSymbolSetInfo)}");
        }

        Localize();
    }

    /// <summary>
    /// Attaches to an install that already exists and shows its current state at once; that first
    /// update runs on the constructing thread, not through the dispatcher.
    /// </summary>
    public DownloadableSymbolSetPickerItemInfo(IInstallToken installToken)
        : this(installToken.ItemInfo)
    {
        _installToken = installToken;
        _installToken.StateChanged += OnInstallStateChanged;
        _installToken.InstallCompleted += OnInstallCompleted;
        _downloadProgressSubscription = _installToken.SafeWeakSubscribe<float>(nameof(_installToken.DownloadPercentage), OnDownloadProgressChanged);
        UpdateInstallState(installToken.State);
    }

    public DownloadableSymbolSetInfo? SymbolSetInfo { get; }

    public override SymbolSetItemPickerType Type => SymbolSetItemPickerType.Downloadable;

    public override Guid Guid => SymbolSetInfo?.Guid ?? Guid.Empty;

    /// <summary>
    /// Falls back to the token's item info, then to an empty string; the first letter is
    /// capitalized.
    /// </summary>
    public string DisplayName => (SymbolSetInfo?.DisplayName ?? _installToken?.ItemInfo?.DisplayName).CapitalizeFirstLetter() ?? string.Empty;

    public string Description => (SymbolSetInfo?.Description ?? (_installToken?.ItemInfo as DownloadableSymbolSetInfo)?.Description).CapitalizeFirstLetter() ?? string.Empty;

    public InstallState InstallState { get; private set; }

    public float DownloadPercentage { get; private set; }

    public string ProgressText { get; private set; } = null!;

    public string InstallStateText { get; private set; } = null!;

    public string DownloadActionText { get; private set; } = null!;

    public string CancelText { get; private set; } = null!;

    public bool IsDownloading { get; private set; }

    /// <summary>
    /// Download is enabled only in AvailableForDownload, Downloaded or Failed, and cancel only
    /// while queued, connecting, downloading or installing, so the two are never enabled together.
    /// </summary>
    public IMvxCommand DownloadCommand => _commands.Get(() => OnDownloadSymbolSet(),
                                                         () => InstallState is InstallState.AvailableForDownload or InstallState.Downloaded or InstallState.Failed);

    public IMvxCommand CancelDownloadCommand => _commands.Get(() => _installToken?.CancelInstallation(),
                                                              () => InstallState is InstallState.DownloadInProgress or InstallState.InstallInProgress or InstallState.DownloadQueued or InstallState.Connecting);

    public override bool Equals(object? obj)
    {
        // Items are equal when their symbol set infos are equal; GetHashCode hashes the same
        // object so the two stay consistent.
        return obj is DownloadableSymbolSetPickerItemInfo typedItem && (SymbolSetInfo?.Equals(typedItem.SymbolSetInfo) ?? false);
    }

    public override int GetHashCode()
    {
        return (SymbolSetInfo).GetHashCode();
    }

    public override string ToString()
    {
        return DisplayName;
    }

    public override void Localize()
    {
        // Resets all four texts to their initial values whatever the current InstallState is.
        SymbolSetInfo?.Localize();

        InstallStateText = Strings.Installing;
        ProgressText = Strings.Waiting;
        DownloadActionText = Strings.Download;
        CancelText = Strings.GenericCancel;
    }

    public virtual void OnDownloadSymbolSet(OnInstallStateChangedHandler? extraInstallEndedHandler = null, bool showNotification = true)
    {
        if (SymbolSetInfo == null)
        {
            return;
        }

        IsDownloading = true;
        // Stored for the handling that runs later, when the token reports Installed or Failed.
        _extraInstallEndedHandler = extraInstallEndedHandler;
        _showNotification = showNotification;
        _installToken = SymbolSetHelper.DownloadAndInstallSymbolSet(SymbolSetInfo,
                                                                    OnInstallStateChanged!,
                                                                    OnInstallCompleted);

        _downloadProgressSubscription = _installToken.SafeWeakSubscribe<float>(nameof(_installToken.DownloadPercentage), OnDownloadProgressChanged);

        // Applies the token's initial state at once on the calling thread, so the commands update
        // before any callback arrives.
        UpdateInstallState(_installToken.State);
    }

    public void OnInstallStateChanged(IInstallToken sender, InstallState newState)
    {
        // Terminal states reach the extra handler immediately on the reporting thread; the UI
        // state update is queued after it.
        if (newState == InstallState.Failed || newState == InstallState.Installed)
        {
            _extraInstallEndedHandler?.Invoke(sender, newState);
        }

        InvokeOnMainThread(() =>
        {
            UpdateInstallState(newState);
        });
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unhooks from the token so that it keeps no references to this item after disposal.
            _downloadProgressSubscription?.Dispose();
            _downloadProgressSubscription = null;

            if (_installToken != null)
            {
                _installToken.StateChanged -= OnInstallStateChanged;
                _installToken.InstallCompleted -= OnInstallCompleted;
                _installToken = null;
            }
        }

        base.Dispose(disposing);
    }

    protected virtual void SetInstalledState()
    {
        IsDownloading = false;
        ProgressText = string.Empty;
        InstallStateText = string.Empty;
        DownloadActionText = string.Empty;

        // A suppressed notification applies to one install only; the flag goes back to true for
        // the next one.
        if (!_showNotification)
        {
            _showNotification = true;
            return;
        }

        if (SymbolSetInfo == null)
        {
            return;
        }

        var notificationMessage = string.Format(Strings.InstalledSymbolSetNotification, SymbolSetInfo.DisplayName);
        CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(notificationMessage));
    }

    private void OnInstallCompleted(IInstallToken token, bool wasCancelled)
    {
        // Runs on the main thread and releases the progress listener and the token; after this,
        // CancelDownloadCommand does nothing.
        InvokeOnMainThread(() =>
        {
            _downloadProgressSubscription?.Dispose();
            _downloadProgressSubscription = null;

            if (_installToken != null)
            {
                _installToken.InstallCompleted -= OnInstallCompleted;
                _installToken = null;
            }
        });
    }

    private void OnDownloadProgressChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        InvokeOnMainThread(() =>
        {
            // Once the token is gone the value reads 100; the int cast truncates, so 42.7 becomes
            // "42%".
            DownloadPercentage = _installToken?.DownloadPercentage ?? 100;
            ProgressText = $"{(int) DownloadPercentage}%";
        });
    }

    private void InvokeOnMainThread(Action action)
    {
        // With a dispatcher registered, the action is queued and the returned task goes to
        // FireAndForget with the logger without being awaited; without a dispatcher, it runs at
        // once on the calling thread.
        if (CoreIoc.Provider.TryResolve<IMainThreadAsyncDispatcher>(out var dispatcher))
        {
            dispatcher
                .ExecuteOnMainThreadAsync(action, true)
                .FireAndForget(_logger);
        }
        else
        {
            action();
        }
    }

    private void UpdateInstallState(InstallState newState)
    {
        InstallState = newState;

        // States not listed here leave the texts as they were; the commands are refreshed in every
        // case.
        switch (InstallState)
        {
            case InstallState.AvailableForDownload:
                SetAvailableForDownloadState();
                break;

            case InstallState.DownloadInProgress:
                SetDownloadInProgressState();
                break;

            case InstallState.DownloadQueued:
                SetDownloadQueuedState();
                break;

            case InstallState.Connecting:
                SetConnectingState();
                break;

            case InstallState.Downloaded:
                SetDownloadedState();
                break;

            case InstallState.InstallInProgress:
                SetInstallInProgressState();
                break;

            case InstallState.Installed:
                SetInstalledState();
                break;

            case InstallState.Failed:
                SetFailedState();
                break;
        }

        DownloadCommand.RaiseCanExecuteChanged();
        CancelDownloadCommand.RaiseCanExecuteChanged();
    }

    private void SetAvailableForDownloadState()
    {
        IsDownloading = false;
        ProgressText = string.Empty;
        InstallStateText = string.Empty;
        DownloadActionText = Strings.Download;
    }

    private void SetDownloadQueuedState()
    {
        // A queued download counts as downloading, while Connecting below does not.
        IsDownloading = true;
        ProgressText = Strings.Waiting;
        InstallStateText = string.Empty;
        DownloadActionText = string.Empty;
    }

    private void SetConnectingState()
    {
        IsDownloading = false;
        ProgressText = Strings.Connecting;
        InstallStateText = string.Empty;
        DownloadActionText = string.Empty;
    }

    private void SetDownloadInProgressState()
    {
        IsDownloading = true;
        // Uses the last reported percentage; OnDownloadProgressChanged keeps this text current
        // afterwards.
        ProgressText = $"{(int) DownloadPercentage}%";
        InstallStateText = string.Empty;
        DownloadActionText = string.Empty;
    }

    private void SetDownloadedState()
    {
        IsDownloading = false;
        ProgressText = string.Empty;
        InstallStateText = string.Empty;
        DownloadActionText = string.Empty;
    }

    private void SetInstallInProgressState()
    {
        IsDownloading = false;
        ProgressText = string.Empty;
        InstallStateText = Strings.Installing;
        DownloadActionText = string.Empty;
    }

    private void SetFailedState()
    {
        IsDownloading = false;
        ProgressText = string.Empty;
        InstallStateText = Strings.InstallFailed;
        DownloadActionText = Strings.Retry;
        // Turns the notification back on, so a retry that succeeds reports its install.
        _showNotification = true;
    }
}
