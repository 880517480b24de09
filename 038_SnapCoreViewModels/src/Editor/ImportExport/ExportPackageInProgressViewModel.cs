/*
 * Runs a single export in the background and reports its progress through the
 * WizardOperationInProgressViewModel base. Each Begin method sets the state to InProgress, builds
 * the success label and creates a new cancellation source. It then starts the service call on a
 * thread-pool task, passing itself as the final argument. Failures are turned into error text
 * either from an upload error or from a local file error category, and a partial local file is
 * deleted. Which of these is used depends only on whether a local file handler was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Sync.Impl;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public sealed class ExportPackageInProgressViewModel : WizardOperationInProgressViewModel
    {
        #region Constants
        /// <summary>
        /// Localization key whose format text receives the package name to build the in-progress
        /// message.
        /// </summary>
        private readonly string _actionFormatKey;
        private readonly string _description;
        private readonly IPackageImportExportService _exportService;
        private readonly string _packageName;
        private readonly IPageSetDescriptor _pageSetDescriptor;
        private readonly IUserDescriptor _userDescriptor;
        /// <summary>
        /// Set only by the syncing export; it selects the sync client's error factory in
        /// OnCancelOrError.
        /// </summary>
        private bool _isSyncExport;
        /// <summary>
        /// Category of the last local failure, set by UpdateErrorStateLocal and read by
        /// UpdateErrorTextLocal.
        /// </summary>
        private FileExportError _localError;
        private string _localExportFilePath;
        /// <summary>
        /// Non-null marks a local file export. Error handling branches on this field alone.
        /// </summary>
        private IExportFileHandler _localFileExportHandler;
        private string _successLabel;
        /// <summary>
        /// Error for upload exports, built in OnCancelOrError and shown by UpdateErrorText.
        /// </summary>
        private BritezaError _uploadError;
        #endregion Constants

        /// <summary>
        /// Page set constructor; the user descriptor stays null, so the user backup methods do not
        /// apply to this instance.
        /// </summary>
        public ExportPackageInProgressViewModel(IPageSetDescriptor pageSetDescriptor, string actionFormatKey, string packageName, string description )
            : base(null, true)
        {
            _pageSetDescriptor = pageSetDescriptor;
            _actionFormatKey = actionFormatKey;
            _packageName = packageName;
            _description = description;
            _exportService = CoreIoc.Provider.Resolve<IPackageImportExportService>();

            Localize();
        }

        /// <summary>
        /// User constructor; the description stays null and the page set descriptor is not set.
        /// </summary>
        public ExportPackageInProgressViewModel(IUserDescriptor userDescriptor, string actionFormatKey, string packageName )
            : base(null, true)
        {
            _userDescriptor = userDescriptor;
            _actionFormatKey = actionFormatKey;
            _packageName = packageName;
            _exportService = CoreIoc.Provider.Resolve<IPackageImportExportService>();

            Localize();
        }

        #region Methods
        public void BeginPageSetQuadaDorExport(bool includeUsageData, IEnumerable<string> shareEmails = null)
        {
            CurrentState = OperationState.InProgress;

            var shareEmailList = shareEmails?.ToList() ?? new List<string>(0); // use an empty list if not provided, to avoid nulls.

            // A null or empty email list gives the "saved" message; one or more addresses give the
            // "shared" message.
            var key = (shareEmails == null || !shareEmailList.Any()) ? Strings.SuccessfullySavedFormat : Strings.SuccessfullySharedFormat;
            _successLabel = string.Format(key, _packageName);
            _cancellationTokenSource = new CancellationTokenSource();
       
            // The service runs off the calling thread; the token is read from the field when the
            // task body starts.
            Task.Run(() =>
                {
                    _exportService.ExportPageSetToQuadaDor(_pageSetDescriptor, _packageName, _description, includeUsageData, shareEmailList, _cancellationTokenSource.Token, this);
                });
        }

        /// <summary>
        /// Unlike the other share methods, shareEmails is passed through as given, with no
        /// empty-list substitution.
        /// </summary>
        public void BeginPageSetSyncingExport(IPageSet sourcePageSet, IEnumerable<string> shareEmails, bool isUpdate)
        {
            CurrentState = OperationState.InProgress;
            // Makes a failure use the sync client's error factory instead of the QuadaDor one.
            _isSyncExport = true;
            // An update reports changed sync permissions; otherwise the export is reported as
            // shared.
            _successLabel = isUpdate ? 
                string.Format(Strings.SuccessfullyUpdatedSyncPermissionsFormat, _packageName) :
                string.Format(Strings.SuccessfullySharedFormat, _packageName);
            
            _cancellationTokenSource = new CancellationTokenSource();
       
            Task.Run(() =>
                {
                    _exportService.ExportPageSetForSyncing(sourcePageSet, shareEmails, _cancellationTokenSource.Token, this);
                });
        }

        public void BeginPageSetLocalExport(IExportFileHandler exportFileHandler, string filePath, bool includeUsageData)
        {
            CurrentState = OperationState.InProgress;
            _localFileExportHandler = exportFileHandler;
            _localExportFilePath = filePath;
            _successLabel = string.Format(Strings.SuccessfullySavedFormat, _packageName);
            _cancellationTokenSource = new CancellationTokenSource();

            Task.Run(() =>
            {
                // The service receives a function that opens the write stream, not an open stream,
                // so the file is created only when the service calls it.
                _exportService.ExportPageSetToStream(_pageSetDescriptor, _packageName, _description, includeUsageData, () => _localFileExportHandler.OpenWriteStream(filePath), _cancellationTokenSource.Token, this);
            });
        }

        public void BeginUserBackupLocal(IExportFileHandler exportFileHandler, string filePath)
        {
            CurrentState = OperationState.InProgress;
            _localFileExportHandler = exportFileHandler;
            _localExportFilePath = filePath;
            _successLabel = string.Format(Strings.SuccessfullySavedFormat, _packageName);
            _cancellationTokenSource = new CancellationTokenSource();

            // The user service is resolved per call; only the package export service is held in a
            // field.
            var userService = CoreIoc.Provider.Resolve<IUserService>();

            Task.Run(() =>
            {
                userService.BackupUser(_userDescriptor, () => _localFileExportHandler.OpenWriteStream(filePath), _cancellationTokenSource.Token, this);
            });
        }

        public void BeginPagesQuadaDorExport(IPageSet sourcePageSet, IEnumerable<Guid> pages, IEnumerable<string> shareEmails = null)
        {
            CurrentState = OperationState.InProgress;

            var shareEmailList = shareEmails?.ToList() ?? new List<string>(0); // use an empty list if not provided, to avoid nulls.

            var key = (shareEmails == null || !shareEmailList.Any()) ? Strings.SuccessfullySavedFormat : Strings.SuccessfullySharedFormat;
            _successLabel = string.Format(key, _packageName);
            _cancellationTokenSource = new CancellationTokenSource();
       
            Task.Run(() =>
                {
                    _exportService.ExportPagesToQuadaDor(sourcePageSet, pages, _packageName, _description, shareEmailList, _cancellationTokenSource.Token, this);
                });
        }

        public void BeginPagesLocalExport(IPageSet sourcePageSet, IEnumerable<Guid> pages, IExportFileHandler exportFileHandler, string filePath)
        {
            CurrentState = OperationState.InProgress;
            _localFileExportHandler = exportFileHandler;
            _localExportFilePath = filePath;
            _successLabel = string.Format(Strings.SuccessfullySavedFormat, _packageName);
            _cancellationTokenSource = new CancellationTokenSource();

            Task.Run(() =>
            {
                _exportService.ExportPagesToStream(sourcePageSet, pages, _packageName, _description, () => _localFileExportHandler.OpenWriteStream(filePath), _cancellationTokenSource.Token, this);
            });
        }

        public void BeginUserBackupQuadaDorExport(IPackageImportExportService importExportServiceOverride = null)
        {
            CurrentState = OperationState.InProgress;

            _successLabel = string.Format(Strings.SuccessfullySavedFormat, _packageName);
            _cancellationTokenSource = new CancellationTokenSource();

            // An override, when given, replaces the stored export service for this call only.
            var exportService = importExportServiceOverride ?? _exportService;

            Task.Run(() =>
            {
                exportService.ExportUserBackupToQuadaDor(_userDescriptor, _packageName, _cancellationTokenSource.Token, this);
            });
        }        

        protected override string GetInProgressText()
        {
            // The action key is looked up in the current string culture; for example, a format of
            // "Exporting {0}" becomes "Exporting Family".
            var format = Localizer.Instance.Localize(_actionFormatKey, Strings.Culture);
            return string.Format(format, _packageName);
        }

        protected override string GetSuccessText()
        {
            return _successLabel;
        }

        protected override void UpdateErrorText()
        {
            // With no local handler, the export was an upload, so the text comes from the upload
            // error, or is null when there is none.
            if (_localFileExportHandler == null)
            {
                ErrorText = _uploadError?.ErrorMessage;
            }
            else
            {
                UpdateErrorTextLocal();
            }
        }

        protected override void OnCancelOrError(bool wasCancelled, Exception e)
        {
            if (_localFileExportHandler == null)
            {
                // Cancelling an upload is reported as a user-cancelled error code rather than left
                // empty.
                if (wasCancelled)
                {
                    _uploadError = new BritezaError(
                        nameof(Strings.QuadaDorErrorCode_UserCancelled),
                        null);
                }
                else
                {
                    // The matching error factory is tried first; if it gives null, an Unknown
                    // error wrapping the exception is used.
                    _uploadError = (_isSyncExport ? SnapSyncClient.FactoryError(e) : QuadaDor.FactoryError(e)) ??
                        new BritezaError(nameof(Strings.QuadaDorErrorCode_Unknown), e);
                }
            }
            else
            {
                UpdateErrorStateLocal(wasCancelled, e);
            }
            // Status text is cleared before the base class handles the new state.
            StatusText = null;
            base.OnCancelOrError(wasCancelled, e);
        }
        #endregion Methods

        #region Private Methods
        private void UpdateErrorTextLocal()
        {
            switch (_localError)
            {
                case FileExportError.None:
                    // No error gives an empty string, not null, as the local error text.
                    ErrorText = string.Empty;
                    break;
                case FileExportError.AccessDenied:
                    ErrorText = Strings.ExportAccessDeniedError;
                    break;
                case FileExportError.InsufficientDiskSpace:
                    ErrorText = Strings.ExportOutOfSpaceError;
                    break;
                case FileExportError.Unknown:
                    ErrorText = Strings.ExportOtherError;
                    break;
                default:
                    break;
            }
        }

        private void UpdateErrorStateLocal(bool wasCancelled, Exception e)
        {
            // Only the exception and its direct inner exception are checked, for access-denied and
            // out-of-disk-space failures.
            if (e == null) // Then wasCancelled is true
            {
                _localError = FileExportError.None;
            }
            else if (e is UnauthorizedAccessException || e.InnerException is UnauthorizedAccessException)
            {
                _localError = FileExportError.AccessDenied;
            }
            else if (e.IsOutOfDiskSpaceException() || (e.InnerException != null && e.InnerException.IsOutOfDiskSpaceException()))
            {
                _localError = FileExportError.InsufficientDiskSpace;
            }
            else
            {
                _localError = FileExportError.Unknown;
            }
            // A cancelled or failed local export removes the file at the chosen path so that no
            // partial file is left.
            if (wasCancelled || e != null)
            {
                _localFileExportHandler.TryDeleteFile(_localExportFilePath);
            }
        }
        #endregion Private Methods
    }
}
