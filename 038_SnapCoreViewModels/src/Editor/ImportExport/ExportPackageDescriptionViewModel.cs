/*
 * Drives the wizard page where the user names and describes an exported page set or page bundle.
 * Every change to the raw name, to the additional validator, or to the localized strings re-runs
 * UpdateName. UpdateName trims the name and checks it against local page sets and, for non-local
 * destinations, against packages already on the server. It then sets Name, ErrorText and
 * NextEnabled. The server list is fetched lazily on the first validation; until it arrives, the
 * check treats it as empty and Next stays disabled behind a "checking" message. Dispose cancels a
 * pending fetch so that its continuation does nothing.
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
using Snap.Core.Services.Impl;
using MvvmCross.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    /// <summary>
    /// View model for a page package description screen.
    /// This screen is used to name and describe a new exported page package.
    /// </summary>
    public class ExportPackageDescriptionViewModel : WizardPageViewModelBase
    {
        #region Constants
        /// <summary>
        /// Both services are resolved from the container when the instance is created, before the
        /// constructor body runs.
        /// </summary>
        private readonly IPackageImportExportService _exportService = CoreIoc.Provider.Resolve<IPackageImportExportService>();
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();

        /// <summary>
        /// Supplied by the caller; SetLocalFileExportHandler only forwards to it and keeps no state
        /// of its own.
        /// </summary>
        private readonly Action<IExportFileHandler, string> _setLocalFileExportDelegate;
        private readonly ImportExportType _type;

        private Func<string, NameValidationResult> _additionalNameValidator;

        private string _description;
        /// <summary>
        /// Null until a server fetch succeeds. While it is null, a valid name for a non-local
        /// destination keeps Next disabled.
        /// </summary>
        private IReadOnlyList<DownloadablePackageInfo> _downloadablePackages;
        /// <summary>
        /// Dispose cancels this source and sets it to null. The fetch continuation checks for both
        /// before it touches any state.
        /// </summary>
        private CancellationTokenSource _fetchCancellationTokenSource;
        private string _rawName;
        #endregion

        #region Constructor
        /// <summary>
        /// The base title comes from GetTitleKey, which throws for ImportExportType.User, so this
        /// page cannot be built for user backups.
        /// </summary>
        public ExportPackageDescriptionViewModel(string suggestedName, string description, ImportExportType type, ExportDestination destination, Action<IExportFileHandler, string> setLocalFileExportDelegate)
            : base(GetTitleKey(type, destination), false)
        {
            Destination = destination;
            _type = type;
            _setLocalFileExportDelegate = setLocalFileExportDelegate;
            // Setting RawName runs UpdateName. For a non-local destination with a non-empty name,
            // this can already start the server fetch here in the constructor.
            RawName = suggestedName;
            Description = description;
            // Local and the remaining non-share destination start with usage data included; Share
            // and ShareSync start with it excluded.
            IncludeUsageData = (destination != ExportDestination.Share && destination != ExportDestination.ShareSync); // included by default unless sharing
            ToggleIncludeUsageDataCommand = new MvxCommand(() => IncludeUsageData = !IncludeUsageData);

            // Localize also re-runs UpdateName, so any error text is built from the current
            // strings.
            Localize();
        }

        /// <summary>
        /// Free resources and references
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancel comes before Dispose and the field is cleared, so a continuation that
                // runs later sees null and returns early.
                _fetchCancellationTokenSource?.Cancel();
                _fetchCancellationTokenSource?.Dispose();
                _fetchCancellationTokenSource = null;
            }
            base.Dispose(disposing);
        }
        #endregion Constructor

        #region Properties

        public ExportDestination Destination { get; }

        private string _nameLabel;
        /// <summary>
        /// Gets or sets the value of the label above the page set name text box.
        /// </summary>
        public string NameLabel
        {
            get => _nameLabel;
            private set
            {
                if (string.Equals(_nameLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nameLabel = value;
                RaisePropertyChanged(nameof(NameLabel));
            }
        }

        /// <summary>
        /// Holds the trimmed name only while it passes every check; UpdateName resets it to null
        /// for empty, whitespace-only or rejected input.
        /// </summary>
        private string _name;
        /// <summary>
        /// Gets the name of the page set, after trimming any leading or trailing whitespace.
        /// </summary>
        public string Name
        {
            get => _name;
            private set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets the name of the package specified by the user.
        /// Will automatically be trimmed, then validated to check that the name contains only valid characters, and that
        /// no other local pages with the same name exist.
        /// </summary>
        public string RawName
        {
            get => _rawName;
            set
            {
                if (string.Equals(_rawName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The change notification is raised before validation, so bindings see the raw
                // text even when it is rejected.
                _rawName = value;
                RaisePropertyChanged(nameof(RawName));
                UpdateName(_rawName);
            }
        }

        private string _descriptionPlaceholderText;
        /// <summary>
        /// Gets or sets the value of the ghost text that appears in the page set description box when it is empty.
        /// </summary>
        public string DescriptionPlaceholderText
        {
            get => _descriptionPlaceholderText;
            private set
            {
                if (string.Equals(_descriptionPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionPlaceholderText = value;
                RaisePropertyChanged(nameof(DescriptionPlaceholderText));
            }
        }

        private string _descriptionLabel;
        /// <summary>
        /// Gets or sets the value of the label above the page set description text box.
        /// </summary>
        public string DescriptionLabel
        {
            get => _descriptionLabel;
            private set
            {
                if (string.Equals(_descriptionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionLabel = value;
                RaisePropertyChanged(nameof(DescriptionLabel));
            }
        }

        public int MaxDescriptionLength => 1000;

        /// <summary>
        /// Gets or sets the package description specified by the user.
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Over-long input is silently ignored: a 1001-character value leaves the old
                // description in place and raises no change notification. Null is accepted.
                if (value != null && value.Length > MaxDescriptionLength) return;

                _description = value;
                RaisePropertyChanged(nameof(Description));
            } 
        }

        private bool _showSpinner;
        /// <summary>
        /// Gets a value indicating whether the task progress spinner should be shown.
        /// </summary>
        public bool ShowSpinner
        {
            get => _showSpinner;
            private set
            {
                if (_showSpinner == value)
                {
                    return;
                }

                _showSpinner = value;
                RaisePropertyChanged(nameof(ShowSpinner));
            }
        }

        private string _errorText;
        /// <summary>
        /// Gets text describing an error in the name field, if one exists.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            private set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Runs only after the built-in check succeeds and can turn that success into any other
        /// result. Assigning a new validator re-checks the current raw name right away.
        /// </summary>
        public Func<string, NameValidationResult> AdditionalNameValidator
        {
            get => _additionalNameValidator;
            set
            {
                if (Equals(_additionalNameValidator, value))
                {
                    return;
                }

                _additionalNameValidator = value;

                RaisePropertyChanged(nameof(AdditionalNameValidator));
                UpdateName(_rawName);
            }
        }

        /// <summary>
        /// Pages use the page bundle extension; PageSet and User both use the page set extension.
        /// </summary>
        public string FileExtension => _type == ImportExportType.Pages ? LocalUserService.PageBundleFileExtension : LocalUserService.PageSetFileExtension;

        /// <summary>
        /// The usage-data option is offered only for page sets and users, never for pages.
        /// </summary>
        public bool ShowIncludeUsageData => _type == ImportExportType.PageSet || _type == ImportExportType.User;

        private string _includeUsageDataLabel;
        public string IncludeUsageDataLabel
        {
            get => _includeUsageDataLabel;
            private set
            {
                if (string.Equals(_includeUsageDataLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _includeUsageDataLabel = value;
                RaisePropertyChanged(nameof(IncludeUsageDataLabel));
            }
        }

        private bool _includeUsageData;
        public bool IncludeUsageData
        {
            get => _includeUsageData;
            set
            {
                if (_includeUsageData == value)
                {
                    return;
                }

                _includeUsageData = value;
                RaisePropertyChanged(nameof(IncludeUsageData));
            }
        }

        public IMvxCommand ToggleIncludeUsageDataCommand { get; }

        #endregion Properties

        #region Methods

        public void SetLocalFileExportHandler(IExportFileHandler exportFileHandler, string filePath)
        {
            _setLocalFileExportDelegate(exportFileHandler, filePath);
        }

        public override void Localize()
        {
            base.Localize();
            NameLabel = Strings.Name;
            DescriptionPlaceholderText = _type == ImportExportType.Pages ? Strings.PagesDescriptionPlaceholder : Strings.PageSetDescriptionPlaceholder;
            // Only the MyTobiiPeltemex destination relabels the Next button: Export for pages, Save
            // for page sets.
            if (Destination == ExportDestination.MyTobiiPeltemex)
            {
                NextButtonLabel = _type == ImportExportType.Pages ? Strings.Export : Strings.GenericSave;
            }
            DescriptionLabel = Strings.Description;
            // The name is re-validated here so that any error text is rebuilt in the newly
            // selected language.
            UpdateName(_rawName);
            IncludeUsageDataLabel = Strings.IncludeUsageData;
        }
        #endregion Methods

        #region Private Methods
        /// <summary>
        /// Called when the user has entered a new page package name.
        /// Checks that the new name is valid.
        /// </summary>
        /// <param name="name">The name the user has entered.</param>
        private void UpdateName(string name)
        {
            string errorText = null;

            // Null, empty and whitespace-only input never reach validation. They fall through to
            // the final reset with no error text, so Next is disabled without a message.
            if (!string.IsNullOrEmpty(name))
            { 
                name = name.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    // This may start the server fetch as a side effect; see
                    // GetDownloadablePackages.
                    var nameValidationResult =  ValidatePackageName(name);

                    // The caller's extra validator is consulted only when the built-in check
                    // succeeded, so its result cannot hide an earlier failure.
                    if (nameValidationResult == NameValidationResult.Success && AdditionalNameValidator != null)
                    {
                        nameValidationResult = AdditionalNameValidator(name);
                    }

                    if (nameValidationResult == NameValidationResult.Success)
                    {
                        Name = name;

                        // A successful name still cannot be used for a non-local destination until
                        // the server list has arrived. The fetch continuation calls UpdateName
                        // again to clear this state.
                        if (Destination != ExportDestination.Local && _downloadablePackages == null) // still checking for server side duplicate name
                        {
                            ErrorText = Strings.CheckingName;
                            NextEnabled = false;
                        }
                        else
                        {
                            ErrorText = null;
                            NextEnabled = true;
                        }

                        return; // we're good!!! 
                    }

                    // ValidatePackageName turns a local AlreadyExists into Success. For a Local
                    // destination, this branch is therefore reached only when
                    // AdditionalNameValidator reports AlreadyExists.
                    if (nameValidationResult == NameValidationResult.AlreadyExists && Destination == ExportDestination.Local)
                    {
                        errorText = _type == ImportExportType.Pages ? Strings.LocalPagesExport_NameValidationResult_AlreadyExists : Strings.LocalPageSetExport_NameValidationResult_AlreadyExists;
                    }
                    else
                    {
                        // All other failures, including a server-side duplicate, are turned into
                        // text by NameValidator according to whether a page bundle or a page set
                        // is being named.
                        var nameValidationType = _type == ImportExportType.Pages ?
                           NameValidationType.QuadaDorPageBundle :
                           NameValidationType.QuadaDorPageSet;
                        errorText = NameValidator.ResultToString(nameValidationResult, nameValidationType);
                    }
                }
            }

            // Reached for empty input and for every failed check.
            Name = null;
            ErrorText = errorText;
            NextEnabled = false;
        }

        private NameValidationResult ValidatePackageName(string name)
        {
            // The local check runs for every destination, even ones that upload to a server.
            var localNameValidationResult = _userService.ValidateNewPageSetName(name);
            // An existing local name does not block export. Any other local failure, such as
            // invalid characters, is returned unchanged and skips the server check.
            if (localNameValidationResult == NameValidationResult.Success || localNameValidationResult == NameValidationResult.AlreadyExists)
            {
                // The server comparison ignores case using the current culture, so "Food" collides
                // with an uploaded "food". While the fetch is pending, the list is empty and
                // nothing collides.
                if (Destination != ExportDestination.Local && GetDownloadablePackages().Any(package => string.Equals(package.Title, name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    localNameValidationResult = NameValidationResult.AlreadyExists;
                }
                else
                {
                    localNameValidationResult = NameValidationResult.Success;
                }
            }

            return localNameValidationResult;
        }

        private IReadOnlyList<DownloadablePackageInfo> GetDownloadablePackages()
        {
            if (_downloadablePackages == null)
            {
                // The spinner stays visible until the continuation runs. A cancelled continuation
                // never clears it.
                ShowSpinner = true;

                _fetchCancellationTokenSource = new CancellationTokenSource();
                // PageSet fetches page sets from the server; any other type fetches page bundles.
                var getDownloadablePackagesTask = _type == ImportExportType.PageSet ?
                    _exportService.GetDownloadablePageSetsAsync(_fetchCancellationTokenSource.Token) :
                    _exportService.GetDownloadablePageBundlesAsync(_fetchCancellationTokenSource.Token);

                // The continuation is scheduled on the synchronization context that is current at
                // this call, so its property changes run on the calling thread's context.
                getDownloadablePackagesTask.ContinueWith(task =>
                {
                    // this task could be cancelled when we dispose the view model while the task is still running.
                    if (_fetchCancellationTokenSource == null || _fetchCancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    ShowSpinner = false;

                    if (task.Result.Success)
                    {
                        // The fetched list is stored and the current raw name re-validated, which
                        // adds the server duplicate check and replaces the "checking" message.
                        _downloadablePackages = task.Result.Value;
                        UpdateName(_rawName);
                    }
                    else
                    {
                        // On failure the list stays null and the service's error message replaces
                        // the name error text.
                        ErrorText = task.Result.Error.ErrorMessage;
                    }
                },
                scheduler: TaskScheduler.FromCurrentSynchronizationContext());

                // The caller gets an empty list at once instead of waiting, so the first
                // validation passes the server check.
                return new List<DownloadablePackageInfo>();
            }

            return _downloadablePackages;
        }

        /// <summary>
        /// PageSet with Share gets the "send" title; every other PageSet destination, including
        /// ShareSync, gets the "save" title. Pages always get the bundle title, User throws, and
        /// any other value returns null.
        /// </summary>
        private static string GetTitleKey(ImportExportType type, ExportDestination destination)
        {
            string titleKey = null;
            switch (type)
            {
                case ImportExportType.PageSet:
                    titleKey = destination == ExportDestination.Share ? "SendACopyOfPageSet" : "SaveACopyOfPageSet";
                    break;
                case ImportExportType.Pages:
                    titleKey = "NameThePageBundle";
                    break;
                case ImportExportType.User:
                    throw new ArgumentException("This view model is not intended to be used for user backups", nameof(type));
            }

            return titleKey;
        }
        #endregion Private Methods
    }
}
