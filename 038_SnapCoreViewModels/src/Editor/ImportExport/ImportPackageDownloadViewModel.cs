/*
 * Downloads an import package to a local file and reports the outcome as one wizard step.
 * DownloadPackage records the target path, display name and completion callback, sets the state to
 * in progress, and starts one of four service downloads chosen by whether the package is a
 * syncable page set and whether a share id is given. Once the base class reports success,
 * VerifySuccess checks the page set version of the written file. On cancellation or failure, the
 * recorded version result is used to pick the error message and whether to offer a Snap update.
 * The completion callback runs only when the state reaches Done.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class ImportPackageDownloadViewModel : WizardOperationInProgressViewModel
    {
        /// <summary>
        /// Resolved once, when the instance is created, from the global container.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _logger = CoreIoc.Provider.Resolve<Microsoft.Extensions.Logging.ILogger<ImportPackageDownloadViewModel>>();

        /// <summary>
        /// Chooses between page set and page bundle wording in the error messages.
        /// </summary>
        protected readonly ImportExportType _type;

        protected BritezaError _downloadError;

        protected string _fileDisplayName;

        protected string _filePath;

        protected Action _onDownloadCompleted;

        protected string _successLabel;

        /// <summary>
        /// Set by VerifySuccess and read later by DoCancelOrError, so the error branch depends on
        /// the last version check that ran.
        /// </summary>
        protected PageSetUtilities.PageSetVersionValidationResult _versionValidationResult;

        public ImportPackageDownloadViewModel(ImportExportType type, bool isLastPage)
            : base(null, isLastPage)
        {
            _type = type;

            // SnapViewModel is resolved each time the command runs, not when this view model is
            // built.
            DownloadSnapCommand = new MvxAsyncCommand(() => CoreIoc.Provider.Resolve<SnapViewModel>().HandleAppUpdateRequestAsync());
            CancelCommand = new MvxCommand(Cancel);

            Localize();
        }

        public IMvxCommand CancelCommand { get; }

        public bool ShowDownloadLatestVersionOfSnapButton
        {
            get => _ShowDownloadLatestVersionOfSnapButton;
            protected set
            {
                if (_ShowDownloadLatestVersionOfSnapButton == value)
                    return;

                _ShowDownloadLatestVersionOfSnapButton = value;
                RaisePropertyChanged(() => ShowDownloadLatestVersionOfSnapButton);
            }
        } private bool _ShowDownloadLatestVersionOfSnapButton = false;

        public string DownloadLatestVersionOfSnapText
        {
            get => _DownloadLatestVersionOfSnapText;
            private set
            {
                if (string.Equals(_DownloadLatestVersionOfSnapText, value, StringComparison.Ordinal))
                    return;

                _DownloadLatestVersionOfSnapText = value;
                RaisePropertyChanged(() => DownloadLatestVersionOfSnapText);
            }
        } private string _DownloadLatestVersionOfSnapText;

        public IMvxCommand DownloadSnapCommand { get; }

        /// <summary>
        /// A share id above zero selects the shared-package download; zero or less falls back to
        /// packageId.
        /// </summary>
        public void DownloadPackage(string destinationFilePath, string fileDisplayName, string packageId, int sharePackageId, bool isSyncablePageSet,
            Action onDownloadCompleted, Services.IPackageImportExportService importService = null)
        {
            _filePath = destinationFilePath;
            _downloadError = null;

            _fileDisplayName = fileDisplayName;
            // Built once per download, so the success text keeps the name given here even if the
            // language changes afterwards.
            _successLabel = string.Format(Strings.SuccessfullyDownloadedFormat, _fileDisplayName);
            _onDownloadCompleted = onDownloadCompleted;

            // Set before the transfer starts, so the in-progress text is shown while the download
            // runs.
            CurrentState = OperationState.InProgress;

            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            if (importService == null)
                importService = CoreIoc.Provider.Resolve<Services.IPackageImportExportService>();

            // Each call gets a new token source, whose token goes to the service; it is stored in
            // the inherited field so cancellation reaches this transfer.
            _cancellationTokenSource = new CancellationTokenSource();

            // In every branch the destination stream is opened through a lambda, so the file is
            // only opened for writing when the service calls it.
            if (!isSyncablePageSet)
            {
                if (sharePackageId > 0)
                    importService.DownloadSharedPackageAsync(sharePackageId, () => fileStore.OpenWrite(destinationFilePath), _cancellationTokenSource.Token, this);
                else
                    importService.DownloadPackageAsync(packageId, () => fileStore.OpenWrite(destinationFilePath), _cancellationTokenSource.Token, this);
            }
            else
            {
                if (sharePackageId > 0)
                    importService.DownloadSharedSyncPageSetAsync(sharePackageId, () => fileStore.OpenWrite(destinationFilePath), _cancellationTokenSource.Token, this);
                else
                    importService.DownloadSyncPageSetAsync(packageId, () => fileStore.OpenWrite(destinationFilePath), _cancellationTokenSource.Token, this);
            }
        }

        public override void Localize()
        {
            base.Localize();

            // Only the last wizard page gets a Done button label; other pages get null.
            NextButtonLabel = IsLastPage ? Strings.GenericDone : null;
            DownloadLatestVersionOfSnapText = Strings.DownloadLatestSnap;
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            if (CurrentState == OperationState.Done)
            {
                // Fires only on the Done state; errors and cancellation do not invoke it.
                _onDownloadCompleted?.Invoke();
            }
        }

        protected override bool VerifySuccess()
        {
            // Only the validation result is kept; the out value is discarded.
            _versionValidationResult = PageSetUtilities.CheckPageSetVersion(_filePath, out _);
            return _versionValidationResult == PageSetUtilities.PageSetVersionValidationResult.Valid;
        }

        protected override string GetInProgressText()
        {
            return string.Format(Strings.DownloadingFileFormat, _fileDisplayName);
        }

        protected override string GetSuccessText()
        {
            return _successLabel;
        }

        protected override void UpdateErrorText()
        {
            ErrorText = _downloadError?.ErrorMessage;
        }

        protected override void OnCancelOrError(bool wasCancelled, Exception e)
        {
            // The async work is not awaited, so this returns at once and faults are only logged;
            // the base handling runs later, at the end of DoCancelOrError.
            DoCancelOrError(wasCancelled, e).FireAndForget(_logger);
        }

        private async Task DoCancelOrError(bool wasCancelled, Exception e)
        {
            // A newer-version result takes precedence over both cancellation and other errors. For
            // example, if the update service is missing or returns null, the device check is
            // skipped and the app store check decides the message.
            if (_versionValidationResult == PageSetUtilities.PageSetVersionValidationResult.NewerVersion)
            {
                Version latestSnapVersion = null;
                if (CoreIoc.Provider.TryResolve(out Services.IAppUpdateService service))
                    latestSnapVersion = await service.GetLatestVersionAsync();

                // Error keys are passed by name, with "page set" or "page bundle" as the format
                // argument.
                if (latestSnapVersion != null && !BritezaDeviceHelper.CanUpdateDevice(latestSnapVersion))
                    _downloadError = new BritezaError(nameof(Strings.DeprecatedDeviceWarning), null, (_type == ImportExportType.PageSet) ? Strings.PageSet : Strings.PageBundle);
                else if (!CoreIoc.Provider.Resolve<SnapAppStore>().CanShowStore)
                    _downloadError = new BritezaError(nameof(Strings.UpdateWithoutAppStoreWarning), null, (_type == ImportExportType.PageSet) ? Strings.PageSet : Strings.PageBundle);
                else
                {
                    _downloadError = new BritezaError(nameof(Strings.ImportPackageNewVersionRequiredFormat), null, (_type == ImportExportType.PageSet) ? Strings.PageSet : Strings.PageBundle);
                    // Only this branch, where the store can be shown, offers the
                    // download-latest-Snap button.
                    ShowDownloadLatestVersionOfSnapButton = true;
                }
            }
            else if (wasCancelled)
            {
                // Cancellation without a newer-version result gets a fixed message and is not
                // logged.
                _downloadError = new BritezaError(nameof(Strings.QuadaDorErrorCode_UserCancelled), null);
            }
            else
            {
                if (_versionValidationResult == PageSetUtilities.PageSetVersionValidationResult.Invalid)
                {
                    // An Invalid version result means the downloaded file could not be read as a
                    // package, so a corrupt-file message is used instead of the transfer
                    // exception's own error.
                    string errorKey = _type == ImportExportType.PageSet ? nameof(Strings.ImportPageSetCorruptFileError) : nameof(Strings.ImportPageBundleCorruptFileError);
                    _downloadError = new BritezaError(errorKey, e);
                }
                else
                    _downloadError = QuadaDor.FactoryError(e) ?? new BritezaError(nameof(Strings.QuadaDorErrorCode_Unknown), e);
                
                // Logged only for real failures, not for cancellation or the newer-version case.
                _logger.LogError(_downloadError.TranslatedException, "Download package failed");
            }

            // Cleared before the base handling so no stale progress text remains.
            StatusText = null;

            base.OnCancelOrError(wasCancelled, e);
        }
    }
}
