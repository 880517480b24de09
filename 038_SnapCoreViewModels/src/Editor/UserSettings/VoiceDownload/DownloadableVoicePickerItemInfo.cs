/*
 * Drives one downloadable text-to-speech voice entry in a voice picker. It starts or cancels the
 * voice's installation and turns the install token's progress into bindable labels, an action
 * image and command availability. The voice-info constructor waits for DownloadCommand to request
 * an install, while the token constructor attaches to an installation already under way. In both
 * cases the item subscribes to the token's State and DownloadPercentage notifications, whose
 * handlers hop to the main thread and feed InstallState, DownloadPercentage and UpdateStateLabels.
 * Completion drops the subscriptions and the token, and Dispose does the same for an item
 * discarded mid-install.
 */
using System;
using System.ComponentModel;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public class DownloadableVoicePickerItemInfo : InstalledOrDownloadableVoicePickerItemBase
{
    private readonly IVoicePreviewService _previewService;
    private readonly IDownloadableTtsVoiceInfo _voiceInfo;

    /// <summary>
    /// Plain download icon, shown at first and restored whenever the state is anything other than
    /// Failed.
    /// </summary>
    private IBritezaImage _downloadImage;
    private IDisposable? _downloadProgressSubscription;
    private InstallState _installState;
    /// <summary>
    /// Non-null only while an installation is tracked; OnInstallCompleted and Dispose reset it to
    /// null, after which the handlers fall back to default values.
    /// </summary>
    private IInstallToken? _installToken;
    private IBritezaImage _retryImage;

    /// <summary>
    /// Handles for the weak State and DownloadPercentage subscriptions, disposed on completion or
    /// in Dispose so that no further notifications reach this item.
    /// </summary>
    private IDisposable? _stateChangedSubscription;

    private string? _progressText;
    private string? _downloadActionText;
    private IBritezaImage? _downloadActionImage;
    private string? _cancelText;
    private string? _installStateText;
    private float _downloadPercentage;

    // we are essentially polymorphic on the voice info
    public DownloadableVoicePickerItemInfo(IDownloadableTtsVoiceInfo voiceInfo) :
        base(voiceInfo.DisplayName, voiceInfo.EngineId, voiceInfo.LanguageCode, voiceInfo.Age, voiceInfo.Gender)
    {
        _previewService = CoreIoc.Provider.Resolve<IVoicePreviewService>();
        _voiceInfo = voiceInfo;

        // An entry starts with its preview ready to play, whatever its install state.
        PreviewState = VoicePreviewState.ReadyToPlay;

        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        DownloadActionImage = _downloadImage = resourceService.GetImage("import.emf");
        // The retry icon is chosen once, from the layout direction at construction, and is never
        // re-chosen later.
        _retryImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
            ? resourceService.GetImage("retry_rtl.emf")
            : resourceService.GetImage("retry.emf");

        DownloadCommand = new MvxCommand(() =>
        {
            // A downloader is resolved on each execution, and OnInstallCompleted is handed to it
            // as the completion callback.
            var downloader = CoreIoc.Provider.Resolve<IDownloaderFactoryService>().Create<IDownloadableTtsVoiceInfo>();

            _installToken = downloader.InstallItemAsync(_voiceInfo, null, OnInstallCompleted);
            _stateChangedSubscription = _installToken.SafeWeakSubscribe<InstallState>(nameof(IInstallToken.State), OnInstallStateChanged);
            _downloadProgressSubscription = _installToken.SafeWeakSubscribe<float>(nameof(IInstallToken.DownloadPercentage), OnDownloadProgressChanged);

            // Reads the token's state right away, so labels and command availability match the
            // install before the first change notification arrives.
            InstallState = _installToken.State;

            UpdateStateLabels();
        }, () => InstallState is InstallState.AvailableForDownload or InstallState.Installed or InstallState.Failed);

        CancelDownloadCommand = new MvxCommand(() =>
        {
            // Only asks the token to cancel; InstallState itself changes later, through the State
            // handler.
            _installToken?.CancelInstallation();
        }, () => InstallState is InstallState.DownloadInProgress or InstallState.InstallInProgress or InstallState.DownloadQueued or InstallState.Connecting);

        // Sets CancelText and the state labels for the current culture; being a public override,
        // it can be run again to refresh them.
        Localize();
    }

    /// <summary>
    /// The chained constructor runs in full first (images, commands, Localize), then this body
    /// hooks the existing token; a token whose ItemInfo is not IDownloadableTtsVoiceInfo makes the
    /// cast throw InvalidCastException.
    /// </summary>
    public DownloadableVoicePickerItemInfo(IInstallToken installToken) : this(((IDownloadableTtsVoiceInfo) installToken.ItemInfo))
    {
        _installToken = installToken;

        // Here completion arrives through the InstallCompleted event rather than a callback, so
        // OnInstallCompleted and Dispose both remove this handler again.
        _installToken.InstallCompleted += OnInstallCompleted;
        _stateChangedSubscription = _installToken.SafeWeakSubscribe<InstallState>(nameof(IInstallToken.State), OnInstallStateChanged);
        _downloadProgressSubscription = _installToken.SafeWeakSubscribe<float>(nameof(IInstallToken.DownloadPercentage), OnDownloadProgressChanged);

        InstallState = installToken.State;

        UpdateStateLabels();
    }

    public override VoicePickerItemType Type => VoicePickerItemType.Downloadable;

    public string ProgressText
    {
        get => _progressText!;
        private set
        {
            if(string.Equals(_progressText, value))
            {
                return;
            }

            _progressText = value;
            RaisePropertyChanged(() => ProgressText);
        }
    }

    public string? DownloadActionText
    {
        get => _downloadActionText;
        private set
        {
            if(string.Equals(_downloadActionText, value))
            {
                return;
            }

            _downloadActionText = value;
            RaisePropertyChanged(() => DownloadActionText);
        }
    }

    public IBritezaImage? DownloadActionImage
    {
        get => _downloadActionImage;
        private set
        {
            if(Equals(_downloadActionImage, value))
            {
                return;
            }

            _downloadActionImage = value;
            RaisePropertyChanged(() => DownloadActionImage);
        }
    }

    public string CancelText
    {
        get => _cancelText!;
        private set
        {
            if(string.Equals(_cancelText, value))
            {
                return;
            }

            _cancelText = value;
            RaisePropertyChanged(() => CancelText);
        }
    }

    public string InstallStateText
    {
        get => _installStateText!;
        private set
        {
            if(string.Equals(_installStateText, value))
            {
                return;
            }

            _installStateText = value;
            RaisePropertyChanged(() => InstallStateText);
        }
    }

    public InstallState InstallState
    {
        get => _installState;
        private set
        {
            if(_installState == value)
            {
                return;
            }

            _installState = value;

            RaisePropertyChanged(() => InstallState);

            // Both commands' can-execute predicates read InstallState, so each change must make
            // the views re-query them.
            DownloadCommand.RaiseCanExecuteChanged();
            CancelDownloadCommand.RaiseCanExecuteChanged();
        }
    }

    public float DownloadPercentage
    {
        get => _downloadPercentage;
        private set
        {
            // Exact float comparison, so any new value raises the change; ProgressText is not
            // refreshed here, and callers follow up with UpdateStateLabels.
            if(_downloadPercentage == value)
            {
                return;
            }
            _downloadPercentage = value;

            RaisePropertyChanged(() => DownloadPercentage);
        }
    }

    public IMvxCommand DownloadCommand { get; }
    public IMvxCommand CancelDownloadCommand { get; }

    /// <summary>
    /// Detaches from the install without calling CancelInstallation, so the installation itself
    /// keeps running.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        _stateChangedSubscription?.Dispose();
        _stateChangedSubscription = null;
        
        _downloadProgressSubscription?.Dispose();
        _downloadProgressSubscription = null;

        if(_installToken is not null)
        {
            _installToken.InstallCompleted -= OnInstallCompleted;
            _installToken = null;
        }

        GC.SuppressFinalize(this);
    }

    public override void Localize()
    {
        base.Localize();

        CancelText = Strings.GenericCancel;

        // CancelText depends only on the culture; the other texts are rebuilt from the current
        // InstallState.
        UpdateStateLabels();
    }

    protected override IVoicePreviewToken? StartPlayingPreview()
    {
        // Only the concrete DownloadableTtsVoiceInfo type gets a preview; any other implementation
        // of the interface returns null.
        if(_voiceInfo is DownloadableTtsVoiceInfo info)
        {
            return _previewService.StartPlayingPreview(info, OnPreviewStateChanged, OnPreviewDonePlaying);
        }

        return null;
    }

    private void OnInstallStateChanged(object? sender, PropertyChangedEventArgs args)
    {
        InvokeOnMainThread(() =>
        {
            // If the token was already released before this queued callback ran, the state falls
            // back to AvailableForDownload.
            InstallState = _installToken?.State ?? InstallState.AvailableForDownload;
            UpdateStateLabels();

            // The retry icon appears only in Failed; every other state shows the download icon.
            DownloadActionImage = _installState == InstallState.Failed
                ? _retryImage
                : _downloadImage;
        });
    }

    private void UpdateStateLabels()
    {
        // Maps each state to three labels; a value not listed here leaves the previous labels as
        // they were.
        switch(InstallState)
        {
        case InstallState.AvailableForDownload:
            ProgressText = string.Empty;
            InstallStateText = string.Empty;
            DownloadActionText = Strings.Download;
            break;
        case InstallState.DownloadQueued:
            ProgressText = Strings.Waiting;
            InstallStateText = string.Empty;
            DownloadActionText = string.Empty;
            break;
        case InstallState.Connecting:
            ProgressText = Strings.Connecting;
            InstallStateText = string.Empty;
            DownloadActionText = string.Empty;
            break;
        case InstallState.DownloadInProgress:
            // The cast truncates rather than rounds, so 42.9 shows as "42%".
            ProgressText = $"{(int) DownloadPercentage}%";
            InstallStateText = string.Empty;
            DownloadActionText = string.Empty;
            break;
        case InstallState.Installed:
            ProgressText = string.Empty;
            InstallStateText = string.Empty;
            DownloadActionText = string.Empty;
            break;
        case InstallState.InstallInProgress:
            ProgressText = string.Empty;
            InstallStateText = Strings.Installing;
            DownloadActionText = string.Empty;
            break;
        case InstallState.Downloaded:
            ProgressText = string.Empty;
            InstallStateText = string.Empty;
            DownloadActionText = string.Empty;
            break;
        // Failed shows an error and turns the action into Retry, which DownloadCommand accepts
        // because Failed is in its can-execute list.
        case InstallState.Failed:
            ProgressText = string.Empty;
            InstallStateText = Strings.InstallFailed;
            DownloadActionText = Strings.Retry;
            break;
        }
    }

    /// <summary>
    /// Runs on the main thread and only tears down tracking; it ignores its parameters and changes
    /// neither InstallState nor the labels.
    /// </summary>
    private void OnInstallCompleted(IInstallToken token, bool wasCancelled)
    {
        InvokeOnMainThread(() =>
        {
            _stateChangedSubscription?.Dispose();
            _stateChangedSubscription = null;
            
            _downloadProgressSubscription?.Dispose();
            _downloadProgressSubscription = null;
            
            if(_installToken is not null)
            {
                // When the token came from DownloadCommand, the handler was passed as a callback
                // and never subscribed, so this removal does nothing.
                _installToken.InstallCompleted -= OnInstallCompleted;
                _installToken = null;
            }
        });
    }

    private void OnDownloadProgressChanged(object? sender, PropertyChangedEventArgs args)
    {
        InvokeOnMainThread(() =>
        {
            // A released token reads as 100 percent; the labels are rebuilt because ProgressText
            // embeds the percentage.
            DownloadPercentage = _installToken?.DownloadPercentage ?? 100.0F;
            UpdateStateLabels();
        });
    }
}
