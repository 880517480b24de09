/*
 * Wraps one installed symbol set as a picker entry, works out its display name and description,
 * and drives an in-place update to a downloadable version. The Update command hands
 * DownloadItemInfo to SymbolSetHelper.DownloadAndInstallSymbolSet and keeps the returned install
 * token. It then weakly subscribes to the token's DownloadPercentage. Token callbacks are
 * marshalled through InvokeOnMainThread into UpdateInstallState, which sets IsDownloading and
 * IsUpdatable; both setters re-query Update's can-execute. On completion the entry reloads its
 * LibraryProperties from the symbol service by Guid and drops the token, and Dispose detaches
 * everything still attached.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using Strings = Snap.Core.Locale.Strings;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public sealed class InstalledSymbolSetPickerItemInfo : SymbolSetPickerItemInfoBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Only used to log failures of the fire-and-forget dispatch in InvokeOnMainThread.
        /// </summary>
        private readonly ILogger _logger = Ioc.CoreIoc.Provider.Resolve<ILogger<InstalledSymbolSetPickerItemInfo>>();
        
        /// <summary>
        /// Uninstall and Update get their command objects through this dictionary, keyed by the
        /// name passed as the last argument of Get.
        /// </summary>
        private readonly CommandDictionary _commands = new CommandDictionary();

        private readonly ISymbolService _symbolService;

        /// <summary>
        /// Set only through DownloadItemInfo, whose setter keeps IsUpdatable equal to whether this
        /// is non-null.
        /// </summary>
        private DownloadableSymbolSetInfo _downloadItemInfo;
        /// <summary>
        /// Weak subscription to the token's DownloadPercentage; disposed on install completion or
        /// on Dispose.
        /// </summary>
        private IDisposable _downloadProgressSubscription;
        /// <summary>
        /// Token of the download/install started by Update; null when none is running, and cleared
        /// again on completion and on Dispose.
        /// </summary>
        private IInstallToken _installToken;
        private bool _isUpdatable;
        private bool _isDownloading;
        
        /// <summary>
        /// Localize must run after LibraryProperties is assigned, because it calls
        /// LibraryProperties.Localize().
        /// </summary>
        public InstalledSymbolSetPickerItemInfo(SymbolSetProperties symbolSetProperties)
        {
            _symbolService = Ioc.CoreIoc.Provider.Resolve<ISymbolService>();
            LibraryProperties = symbolSetProperties;

            Localize();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SymbolSetProperties LibraryProperties { get; private set; }

        public override Guid Guid => LibraryProperties.Guid;

        public string DisplayName
        {
            get
            {
                // Lookup order: the stored DisplayName used as a localization key, then the key
                // SymbolSetNameMapper derives from Guid in the current locale, then the raw
                // DisplayName text. If neither key resolves, the stored string is shown unchanged.
                if (Locale.Localizer.Instance.TryLocalize(LibraryProperties.DisplayName, out var displayName))
                {
                    return displayName;
                }

                if (Locale.Localizer.Instance.TryLocalize(
                        SymbolSetNameMapper.GetDisplayNameKey(Guid),
                        Locale.Localizer.Instance.CurrentLocale, 
                        out var symbolSetDisplayName))
                {
                    return symbolSetDisplayName;
                }

                return LibraryProperties.DisplayName;
            }
        }

        public string Description
        {
            get
            {
                if (Locale.Localizer.Instance.TryLocalize(LibraryProperties.Description, out var description))
                {
                    return description;
                }

                // Same three-step fallback as DisplayName: stored text as key, Guid-derived key,
                // raw stored text.
                return Locale.Localizer.Instance.TryLocalize(
                    SymbolSetNameMapper.GetDescriptionKey(Guid),
                    Locale.Localizer.Instance.CurrentLocale,
                    out var symbolSetDescription)
                    ? symbolSetDescription
                    : LibraryProperties.Description;
            }
        }

        public override SymbolSetItemPickerType Type => SymbolSetItemPickerType.Installed;

        public DownloadableSymbolSetInfo DownloadItemInfo
        {
            get => _downloadItemInfo;
            set
            {
                if (Equals(_downloadItemInfo, value))
                {
                    return;
                }

                _downloadItemInfo = value;
                // Assigning null disables Update; any non-null download entry enables it again,
                // subject to IsDownloading.
                IsUpdatable = _downloadItemInfo != null;
            }
        }

        public bool IsUpdatable
        {
            get => _isUpdatable;
            private set
            {
                if (_isUpdatable == value)
                {
                    return;
                }

                _isUpdatable = value;
                // Update's can-execute reads this flag, so bound controls must be told to re-query
                // it on every change.
                Update.RaiseCanExecuteChanged();
            }
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                if (_isDownloading == value)
                {
                    return;
                }

                _isDownloading = value;
                // Same reason as IsUpdatable: a running download must grey out Update.
                Update.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Built-in sets cannot be removed; a null LibraryProperties counts as not built-in, so it
        /// reads as uninstallable.
        /// </summary>
        public bool IsUninstallable => !(LibraryProperties?.IsBuiltIn ?? false);

        public float DownloadPercentage { get; private set; }
        public string DeleteLabel { get; private set; }
        public string UpdateLabel { get; private set; }
        public InstallState InstallState { get; private set; }
        
        public IMvxCommand Uninstall => _commands.Get(
            () => { _symbolService.RemoveLibrary(LibraryProperties, deleteFile: true); },
            () => IsUninstallable,
            nameof(Uninstall));

        public IMvxCommand Update => _commands.Get(
            () =>
            {
                // The token must exist before subscribing to its progress and reading its state
                // below. OnInstallStateChanged and OnInstallCompleted are the handlers Dispose
                // later removes from the token's events.
                _installToken = SymbolSetHelper.DownloadAndInstallSymbolSet(
                    DownloadItemInfo,
                    OnInstallStateChanged,
                    OnInstallCompleted);
                
                _downloadProgressSubscription =
                    _installToken.SafeWeakSubscribe<float>(nameof(IInstallToken.DownloadPercentage),
                        OnDownloadProgressChanged);

                // Applies the token's current state at once, so the flags are right before the
                // first StateChanged callback arrives.
                UpdateInstallState(_installToken.State);
            },
            () => IsUpdatable && DownloadItemInfo != null && !IsDownloading,
            nameof(Update));

        public override string ToString() => DisplayName;

        public override void Localize()
        {
            DeleteLabel = Strings.GenericDelete;
            UpdateLabel = Strings.GenericUpdate;
            LibraryProperties.Localize();
        }

        public override bool Equals(object obj)
        {
            // Two entries are equal when their LibraryProperties are equal; an entry with null
            // LibraryProperties equals nothing.
            var other = obj as InstalledSymbolSetPickerItemInfo;
            return other != null &&
                   LibraryProperties?.Equals(other.LibraryProperties) == true;
        }

        public override int GetHashCode()
        {
            return LibraryProperties.GetHashCode();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _downloadProgressSubscription?.Dispose();
                _downloadProgressSubscription = null;

                if (_installToken != null)
                {
                    // Detaches the handlers given to DownloadAndInstallSymbolSet, so a
                    // still-running install stops calling into this disposed entry.
                    _installToken.StateChanged -= OnInstallStateChanged;
                    _installToken.InstallCompleted -= OnInstallCompleted;
                    _installToken = null;
                }
            }

            base.Dispose(disposing);
        }

        private void OnDownloadProgressChanged( object sender, PropertyChangedEventArgs args)
        {
            InvokeOnMainThread(
                () =>
                {
                    // Falls back to 100 when completion has already cleared the token.
                    DownloadPercentage = _installToken?.DownloadPercentage ?? 100f;
                });
        }

        private void UpdateInstallState(InstallState state)
        {
            InstallState = state;
            // Any state value not listed throws ArgumentOutOfRangeException rather than leaving
            // the flags stale.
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
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetFailedState()
        {
            IsDownloading = false;
            // After a failure Update becomes available again, provided a download entry is still
            // set.
            IsUpdatable = _downloadItemInfo != null;
        }

        private void SetInstalledState()
        {
            IsDownloading = false;
        }

        private void SetInstallInProgressState()
        {
            IsDownloading = false;
            IsUpdatable = false;
            // Shows the token's last percentage during installation, or 100 if there is no token.
            DownloadPercentage = _installToken?.DownloadPercentage ?? 100f;
        }

        private void SetDownloadedState()
        {
            IsDownloading = false;
        }

        private void SetConnectingState()
        {
            IsDownloading = false;
        }

        private void SetDownloadQueuedState()
        {
            // A queued download already counts as downloading, so Update stays disabled while
            // waiting.
            IsDownloading = true;
            IsUpdatable = false;
        }

        private void SetDownloadInProgressState()
        {
            IsDownloading = true;
            IsUpdatable = false;
            // Defaults to 0 when there is no token, unlike the install phase's 100.
            DownloadPercentage = _installToken?.DownloadPercentage ?? 0f;
        }

        private void SetAvailableForDownloadState()
        {
            IsDownloading = false;
        }

        private void OnInstallCompleted(IInstallToken token, bool wasCancelled)
        {
            InvokeOnMainThread(
                () =>
                {
                    // Runs for cancelled installs too; re-reads the installed set with this Guid
                    // to pick up its new properties, and keeps the old ones if none is found.
                    var library = _symbolService.LibrariesInstalled()
                        .FirstOrDefault(lib => lib.Guid == Guid);
                    if (library != null)
                    {
                        LibraryProperties = library;
                    }

                    _downloadProgressSubscription?.Dispose();
                    _downloadProgressSubscription = null;
                    _installToken = null;
                });
        }

        private void OnInstallStateChanged(IInstallToken sender, InstallState newState)
        {
            InvokeOnMainThread(
                () =>
                {
                    UpdateInstallState(newState);
                });
        }
        
        private void InvokeOnMainThread(Action action)
        {
            // With a registered dispatcher the action is queued on the main thread and not
            // awaited; otherwise it runs synchronously on the calling thread.
            if (Ioc.CoreIoc.Provider.TryResolve<IMainThreadAsyncDispatcher>(out var dispatcher))
            {
                dispatcher.ExecuteOnMainThreadAsync(action, true).FireAndForget(_logger);
            }
            else
            {
                action.Invoke();
            }
        }
    }
}
