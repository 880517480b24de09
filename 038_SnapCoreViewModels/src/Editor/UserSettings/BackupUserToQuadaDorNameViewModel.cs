using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    /// <summary>
    /// Page that asks the user to enter a name for the user package that will show up in
    /// the online account page.
    /// </summary>
    public class BackupUserToQuadaDorNameViewModel : WizardPageViewModelBase
    {
        public ExportDestination Destination { get; }

        public string NameLabel
        {
            get { return _nameLabel; }
            private set
            {
                if (string.Equals(_nameLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nameLabel = value;
                RaisePropertyChanged(() => NameLabel);
            }
        }

        public string Name
        {
            get { return _name; }
            private set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>Gets or sets the raw (unsanitized) name the user has entered.</summary>
        /// <remarks>This name is sanitized to produce <see cref="Name"/>.</remarks>
        public string RawName
        {
            get { return _rawName; }
            set
            {
                if (string.Equals(_rawName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rawName = value;

                RaisePropertyChanged(() => RawName);

                // Every edit revalidates, including the check against backups already on the
                // account.
                UpdateName(_rawName);
            }
        }

        /// <summary>Gets a value indicating whether to show a spinner.</summary>
        /// <remarks>This spinner is shown while we are checking whether the name is valid.
        /// It is not shown while the name is being uploaded.</remarks>
        public bool ShowSpinner
        {
            get { return _showSpinner; }
            private set
            {
                if (_showSpinner == value)
                {
                    return;
                }

                _showSpinner = value;
                RaisePropertyChanged(() => ShowSpinner);
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            private set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        public Func<string, NameValidationResult> AdditionalNameValidator
        {
            get { return _additionalNameValidator; }
            set
            {
                if (Equals(_additionalNameValidator, value))
                {
                    return;
                }

                _additionalNameValidator = value;
                RaisePropertyChanged(() => AdditionalNameValidator);

                // Swapping the extra validator rechecks the text already entered.
                UpdateName(_rawName);
            }
        }

        public string FileExtension => LocalUserService.UserBackupExtension;

        public override void Localize()
        {
            base.Localize();

            NameLabel = Strings.Name;

            // Revalidating regenerates the error or "checking" message in the new language.
            UpdateName(_rawName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling before nulling lets a pending fetch continuation see the cancellation
                // and return without touching this page.
                _fetchCancellationTokenSource?.Cancel();
                _fetchCancellationTokenSource?.Dispose();
                _fetchCancellationTokenSource = null;
            }

            base.Dispose(disposing);
        }

        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        private readonly IPackageImportExportService _exportService;

        private Func<string, NameValidationResult> _additionalNameValidator;
        private IReadOnlyList<DownloadablePackageInfo> _downloadablePackages;
        private CancellationTokenSource _fetchCancellationTokenSource;

        private string _rawName;
        private string _nameLabel;
        private string _name;
        private bool _showSpinner;
        private string _errorText;

        public BackupUserToQuadaDorNameViewModel(string suggestedName, IPackageImportExportService importExportServiceOverride = null)
            : base("BackupUserMyTobiiPeltemexTitle", false)
        {
            _exportService = importExportServiceOverride ?? CoreIoc.Provider.Resolve<IPackageImportExportService>();

            // Must follow the _exportService assignment, because validating the first name starts
            // the fetch through that service.
            RawName = suggestedName;

            Localize();
        }

        private void UpdateName(string name)
        {
            string errorText = null;
            if (!string.IsNullOrEmpty(name))
            {
                // Whitespace-only input trims to empty and is treated as blank, with no error
                // message.
                name = name.Trim();

                // only do more after we've done some basic clean-up
                if (!string.IsNullOrEmpty(name))
                {
                    NameValidationResult result = ValidateBackupName(name);
                    // The extra validator is consulted only after the built-in checks pass, so the
                    // first failing result is the one reported.
                    if (result == NameValidationResult.Success && AdditionalNameValidator != null)
                    {
                        result = AdditionalNameValidator(name);
                    }

                    if (result == NameValidationResult.Success)
                    {
                        // Name is published even while the server list is pending, but Next stays
                        // off until the recheck that follows the fetch.
                        Name = name;

                        // we must determine if the package name is OK- don't allow it to already
                        // exist on the server
                        if (_downloadablePackages == null)
                        {
                            // if we haven't fetched the list of other packages, we need to fetch them now.
                            ErrorText = Strings.CheckingName;
                            NextEnabled = false;
                        }
                        else
                        {
                            ErrorText = null;
                            NextEnabled = true;
                        }

                        return;
                    }

                    errorText = NameValidator.ResultToString(result, NameValidationType.QuadaDorUserBackup);
                }
            }

            // Blank or rejected input clears Name and disables Next; blank input leaves ErrorText
            // null.
            Name = null;
            ErrorText = errorText;
            NextEnabled = false;
        }

        private NameValidationResult ValidateBackupName(string name)
        {
            NameValidationResult result = _userService.ValidateNewUserName(name);
            // A clash with a local user name does not matter for a backup title; only existing
            // backup titles on the account do. Backing up "Sam" while user "Sam" exists locally is
            // valid unless the account already holds a backup titled "sam". Other failures pass
            // through unchanged.
            if (result == NameValidationResult.Success || result == NameValidationResult.AlreadyExists)
            {
                // Until the fetch completes this is empty, so no title can clash yet.
                DownloadablePackageInfo[] backups = GetDownloadableBackups().ToArray();
                if (backups.Any(package => string.Equals(package.Title, name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    result = NameValidationResult.AlreadyExists;
                }
                else
                {
                    result = NameValidationResult.Success;
                }
            }

            return result;
        }

        private IReadOnlyList<DownloadablePackageInfo> GetDownloadableBackups()
        {
            // The list is fetched only while it is unknown. After a failed fetch it stays null, so
            // the next validation starts another fetch.
            if (_downloadablePackages == null)
            {
                ShowSpinner = true;
                _fetchCancellationTokenSource = new CancellationTokenSource();

                // here we're invoking an async task, but returning the set so we don't wait on it (because we can't).
                // we're using TaskScheduler.FromCurrentSynchronizationContext so the service does not need to worry
                // about being threaded-away from the UI thread.
                _exportService.GetDownloadableUserBackupsAsync(_fetchCancellationTokenSource.Token).ContinueWith(task =>
                {
                    // if our cancellation token has been signaled, we must leave!
                    if (_fetchCancellationTokenSource == null || _fetchCancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    ShowSpinner = false;

                    if (task.Result.Success)
                    {
                        _downloadablePackages = task.Result.Value;
                        // Rechecks the current text against the fetched titles. If the text is
                        // still valid, this is what finally enables Next.
                        UpdateName(_rawName);
                    }
                    else
                    {
                        // On failure Next stays off from the earlier "checking" pass, and the
                        // server's message replaces the "checking" text.
                        ErrorText = task.Result.Error.ErrorMessage;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                // return an empty list.
                return new List<DownloadablePackageInfo>();
            }

            return _downloadablePackages;
        }

    }
}
