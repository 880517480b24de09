/*
 * Lets the user pick where a new page set comes from: licensed bundled page sets grouped by
 * language, page sets of existing users, or a local file. Changing Source clears the selection and
 * file fields and rebuilds PageSetGroupings through InitializePageSetOptions. Next is enabled by a
 * selected item, or in File mode by a stream provider whose validation result, reported from
 * outside through SetFileError, is Valid. UpdateFileErrorText turns that result into instruction
 * or error text and can show a button that requests an app update; it runs asynchronously and is
 * never awaited.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using static Snap.Core.EntityModel.PageSetUtilities;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteza.LanguageModel.Core;
using SnapPageSetContentIdentifiers = Snap.Core.Services.Impl.
PageSetContentIdentifiers;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class CreatePageSetPickerViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// The source decides what the page lists: File shows the local import area instead of
        /// groupings.
        /// </summary>
        public enum PageSetSource
        {
            Preinstalled,
            User,
            File
        }

        /// <summary>
        /// Passed to FireAndForget for the file text updates that run without being awaited.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<Microsoft.Extensions.Logging.ILogger<CreatePageSetPickerViewModel>>();
        private readonly IBritezaImage _checkmarkImage;
        private readonly IBritezaImage _infoImage;
        /// <summary>
        /// Backs PageSetGroupings; cleared and refilled in place on each source change, so the
        /// exposed sequence is always this same list.
        /// </summary>
        private readonly List<IBasePageSetGrouping> _pageSetGroupings = new List<IBasePageSetGrouping>();
        /// <summary>
        /// Resolved at construction and re-resolved in InitializePageSetOptions if null.
        /// </summary>
        private IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        private Func<Stream> _localFileStreamProvider;
        private PageSetSource _pageSetSource;
        private NewPageSetItemInfo _selectedPageSet;
        /// <summary>
        /// User page set groupings built on the first switch to User and reused on later switches
        /// for the life of this view model.
        /// </summary>
        private List<IBasePageSetGrouping> _userPageSetGroupings;
        /// <summary>
        /// Validation result for the current file; reset to Valid whenever LocalFileStreamProvider
        /// is assigned and replaced through SetFileError.
        /// </summary>
        private PageSetVersionValidationResult _validationResult;

        public CreatePageSetPickerViewModel() :
            base("SelectPageSet")
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

            _infoImage = resourceService.GetImage("info.emf");
            _checkmarkImage = resourceService.GetImage("checkmark_teal.emf");

            // The view model that handles the update request is resolved only when the command
            // runs.
            DownloadSnapCommand = new MvxAsyncCommand(() => CoreIoc.Provider.Resolve<SnapViewModel>().HandleAppUpdateRequestAsync());
            // Called directly because the field already holds Preinstalled, its default, so
            // assigning Source would return before building the list.
            InitializePageSetOptions(PageSetSource.Preinstalled);

            Localize();
        }

        #region Properties

        string _preinstalledPageSetsLabel;
        public string PreinstalledPageSetsLabel
        {
            get { return _preinstalledPageSetsLabel; }
            private set
            {
                if (string.Equals(_preinstalledPageSetsLabel, value))
                {
                    return;
                }
                _preinstalledPageSetsLabel = value;
                RaisePropertyChanged(() => PreinstalledPageSetsLabel);
            }
        }

        string _userPageSetsLabel;
        public string UserPageSetsLabel
        {
            get { return _userPageSetsLabel; }
            private set
            {
                if (string.Equals(_userPageSetsLabel, value))
                {
                    return;
                }
                _userPageSetsLabel = value;
                RaisePropertyChanged(() => UserPageSetsLabel);
            }
        }

        string _fileLabel;
        public string FileLabel
        {
            get { return _fileLabel; }
            private set
            {
                if (string.Equals(_fileLabel, value))
                {
                    return;
                }
                _fileLabel = value;
                RaisePropertyChanged(() => FileLabel);
            }
        }

        public NewPageSetItemInfo SelectedPageSet
        {
            get { return _selectedPageSet; }
            set
            {
                if (Equals(_selectedPageSet, value))
                {
                    return;
                }
                _selectedPageSet = value;
                RaisePropertyChanged(() => SelectedPageSet);
                // Outside File mode Next depends on the selection, so it is re-evaluated on every
                // change.
                UpdateNextEnabled();
            }
        }

        public PageSetSource Source
        {
            get { return _pageSetSource; }
            set
            {
                if (_pageSetSource == value)
                {
                    return;
                }
                _pageSetSource = value;
                RaisePropertyChanged(() => Source);
                // The source is stored before these resets so UpdateNextEnabled, which they run,
                // checks the new source; clearing the provider also resets validation and shows
                // the file instructions again.
                SelectedPageSet = null;
                LocalFileStreamProvider = null;
                LocalFilePath = null;
                InitializePageSetOptions(value);
            }
        }

        public IEnumerable<IBasePageSetGrouping> PageSetGroupings => _pageSetGroupings;

        bool _showLocalFileImport;
        public bool ShowLocalFileImport
        {
            get { return _showLocalFileImport; }
            private set
            {
                if (_showLocalFileImport == value)
                {
                    return;
                }

                _showLocalFileImport = value;
                RaisePropertyChanged(() => ShowLocalFileImport);
            }
        }

        /// <summary>
        /// Used by the local-file page as its only accepted extension and in the file instruction
        /// text.
        /// </summary>
        public string PageSetFileExtension => LocalUserService.PageSetFileExtension;

        string _fileInstructionText;
        public string FileInstructionText
        {
            get { return _fileInstructionText; }
            private set
            {
                if (string.Equals(_fileInstructionText, value))
                {
                    return;
                }
                _fileInstructionText = value;
                RaisePropertyChanged(() => FileInstructionText);
            }
        }

        string _fileErrorText;
        public string FileErrorText
        {
            get { return _fileErrorText; }
            private set
            {
                if (string.Equals(_fileErrorText, value))
                {
                    return;
                }
                _fileErrorText = value;
                RaisePropertyChanged(() => FileErrorText);
            }
        }

        string _localFilePath;
        public string LocalFilePath
        {
            get { return _localFilePath; }
            set
            {
                if (string.Equals(_localFilePath, value))
                {
                    return;
                }

                _localFilePath = value;
                RaisePropertyChanged(() => LocalFilePath);
            }
        }

        bool _showDownloadLatestVersionOfSnapButton;
        public bool ShowDownloadLatestVersionOfSnapButton
        {
            get { return _showDownloadLatestVersionOfSnapButton; }
            private set
            {
                if (_showDownloadLatestVersionOfSnapButton == value)
                {
                    return;
                }

                _showDownloadLatestVersionOfSnapButton = value;
                RaisePropertyChanged(() => ShowDownloadLatestVersionOfSnapButton);
            }
        }

        string _downloadLatestVersionOfSnapText;
        public string DownloadLatestVersionOfSnapText
        {
            get { return _downloadLatestVersionOfSnapText; }
            private set
            {
                if (string.Equals(_downloadLatestVersionOfSnapText, value))
                {
                    return;
                }
                _downloadLatestVersionOfSnapText = value;
                RaisePropertyChanged(() => DownloadLatestVersionOfSnapText);
            }
        }

        public IMvxCommand DownloadSnapCommand { get; }

        /// <summary>
        /// Every assignment, even of the same delegate or null, resets validation to Valid, hides
        /// the download button, re-evaluates Next and refreshes the file text, so a new file is
        /// accepted until SetFileError reports otherwise.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public Func<Stream> LocalFileStreamProvider
        {
            set
            {
                _localFileStreamProvider = value;
                RaisePropertyChanged(() => LocalFileStreamProvider);
                _validationResult = PageSetVersionValidationResult.Valid;
                ShowDownloadLatestVersionOfSnapButton = false;
                UpdateNextEnabled();

                UpdateFileErrorText().FireAndForget(_logger);
            }
            get { return _localFileStreamProvider; }
        }

        PageSetDescriptionDialogViewModel _pageSetDescriptionDialogViewModel;
        public PageSetDescriptionDialogViewModel PageSetDescriptionDialogViewModel
        {
            get { return _pageSetDescriptionDialogViewModel; }
            private set
            {
                if (Equals(_pageSetDescriptionDialogViewModel, value))
                {
                    return;
                }
                _pageSetDescriptionDialogViewModel = value;
                RaisePropertyChanged(() => PageSetDescriptionDialogViewModel);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Call this after setting LocalFileStreamProvider, because that setter resets the result
        /// to Valid. In File mode Next is then disabled for any result other than Valid, and the
        /// error text is updated without being awaited.
        /// </summary>
        public void SetFileError(PageSetVersionValidationResult validationResult)
        {
            _validationResult = validationResult;

            UpdateNextEnabled();

            UpdateFileErrorText().FireAndForget(_logger);
        }

        public override void Localize()
        {
            base.Localize();

            PreinstalledPageSetsLabel = Strings.PageSetSource_Preinstalled;
            UserPageSetsLabel = Strings.PageSetSource_User;
            FileLabel = Strings.PageSetSource_File;
            DownloadLatestVersionOfSnapText = Strings.DownloadLatestSnap;

            // The file text is rebuilt because its strings depend on the language; the groupings
            // localize their own text.
            UpdateFileErrorText().FireAndForget(_logger);

            foreach (var grouping in _pageSetGroupings)
            {
                grouping.Localize();
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the list for a source: bundled page sets grouped by language, the cached
        /// groupings of existing users, or nothing with the local import area shown.
        /// </summary>
        private void InitializePageSetOptions(PageSetSource source)
        {
            _pageSetGroupings.Clear();
            ShowLocalFileImport = false;

            if (source == PageSetSource.Preinstalled)
            {
                // Each licensed bundled page set is grouped by its conformed language code, and
                // the item is given that same code, so the group key and the item language match.
                var groups = CoreIoc.Provider.Resolve<IBundledPageSetService>()
                    .GetLicensedBundledPageSets()
                    .GroupBy(ps => ps.Descriptor.IsoLanguageCode.ConformToIso(),
                        ps => new NewPageSetItemInfo(
                            ps.Descriptor,
                            _infoImage,
                            _checkmarkImage,
                            showTimestamp: false,
                            ps.Descriptor.IsoLanguageCode.ConformToIso(),
                            OnShowPageSetInfo),
                        (lang, pageSetItemInfos) => new CulturePageSetGrouping(lang, pageSetItemInfos))
                    .ToList();

                // These calls add fixed bundled page sets, found by content identifier, to the
                // en-US group and then the en-CA group; each call is skipped when that group does
                // not exist.
                AddToGrouping(groups,
                    "en-US",
                    new[]
                    {
                        SnapPageSetContentIdentifiers.MP30SpanishEnglishBilingualIdentifier,
                        SnapPageSetContentIdentifiers.MP40SpanishEnglishBilingualIdentifier,
                        SnapPageSetContentIdentifiers.MP66SpanishEnglishBilingualIdentifier
                    });

                AddToGrouping(groups,
                    "en-US",
                    new[]
                    {
                        SnapPageSetContentIdentifiers.ExpressSpanishEnglishBilingual18Identifier,
                    });

                AddToGrouping(groups,
                    "en-US",
                    new[]
                    {
                        SnapPageSetContentIdentifiers.AphasiaEnglishSpanishBilingualIdentifier,
                    });

                AddToGrouping(groups,
                    "en-CA",
                    new[]
                    {
                        SnapPageSetContentIdentifiers.ExpressCanadaFrenchEnglishBilingual18Identifier
                    });

                // Groups are ordered by culture name for the current locale before being exposed.
                SortPageSetGroupings(groups);

                _pageSetGroupings.AddRange(groups);
            }
            else if (source == PageSetSource.User)
            {
                _userService = _userService ?? CoreIoc.Provider.Resolve<IUserService>();

                if (_userService == null)
                {
                    return;
                }

                // The groupings are built once; later switches to User reuse them, so users or
                // page sets added meanwhile are not shown until a new view model is created.
                _userPageSetGroupings = _userPageSetGroupings ??
                    GetUserPageSetGroupings(_userService, OnShowPageSetInfo, _infoImage, _checkmarkImage);

                _pageSetGroupings.AddRange(_userPageSetGroupings);
            }
            else
            {
                ShowLocalFileImport = true;
            }

            // Raised once per rebuild, after the list has been refilled in place.
            RaisePropertyChanged(() => (PageSetGroupings));
        }

        /// <summary>
        /// Finds the group whose culture name matches the code, ignoring case, and appends items
        /// for the identifiers whose bundled descriptor is not null. It does nothing when the group
        /// is missing or no item was built.
        /// </summary>
        private void AddToGrouping(List<CulturePageSetGrouping> groups,
            string isoLanguageCode, string[] contentIdentifiers)
        {
            var group = groups.Find(psg =>
                string.Equals(psg.Key.Name, isoLanguageCode, StringComparison.OrdinalIgnoreCase));

            if (group == null)
            {
                return;
            }

            var list = new List<NewPageSetItemInfo>();

            foreach (var contentId in contentIdentifiers)
            {
                var contentPageSetDescriptor = CoreIoc.Provider
                    .Resolve<IBundledPageSetService>()
                    .GetBundledPageSet(contentId).Descriptor;

                if (contentPageSetDescriptor != null)
                {
                    list.Add(new NewPageSetItemInfo(
                        contentPageSetDescriptor,
                        _infoImage,
                        _checkmarkImage,
                        showTimestamp: false,
                        isoLanguageCode,
                        OnShowPageSetInfo));
                }
            }

            if (list.Count == 0)
            {
                return;
            }

            group.Add(list);
        }

        /// <summary>
        /// Builds groupings user by user, each user's groups sorted by culture. Example: users A, B
        /// and C with B current give B, A, C, because OrderBy is stable and only the current user
        /// gets key 0; with no current user all keys are 1 and the order stays as given.
        /// </summary>
        private static List<IBasePageSetGrouping> GetUserPageSetGroupings(IUserService userService,
            Action<NewPageSetItemInfo> onShowInfo, IBritezaImage infoImage, IBritezaImage checkmarkImage)
        {
            var currUser = userService.CurrentUser;
            var userGroupingList = new List<IBasePageSetGrouping>();

            // Put the current user at the top.
            var users = userService.Users.OrderBy(u => u.UniqueId.Equals(currUser?.Descriptor?.UniqueId) ? 0 : 1);
            foreach (var user in users)
            {
                // Page sets are sorted by friendly name before grouping; GroupBy keeps source
                // order, so items within each language group stay in name order.
                var pageSetsForUser = userService.GetPageSets(user)
                    .OrderBy(ps => ps.FriendlyName)
                    .ToList()
                    .GroupBy(ps => ps.IsoLanguageCode.ConformToIso(),
                        ps => new NewPageSetItemInfo(
                            ps,
                            infoImage,
                            checkmarkImage,
                            showTimestamp: true,
                            ps.IsoLanguageCode.ConformToIso(),
                            onShowInfo),
                        (lang, pageSetItemInfos) => new UserCulturePageSetGrouping(user, lang, pageSetItemInfos))
                    .ToList();

                SortPageSetGroupings(pageSetsForUser);

                userGroupingList.AddRange(pageSetsForUser);
            }

            return userGroupingList;
        }

        /// <summary>
        /// In File mode Next needs a stream provider and a Valid result; in the other modes it
        /// needs only a selected item.
        /// </summary>
        private void UpdateNextEnabled()
        {
            if (_pageSetSource == PageSetSource.File)
            {
                NextEnabled = _localFileStreamProvider != null &&
                    _validationResult == PageSetVersionValidationResult.Valid;
            }
            else
            {
                NextEnabled = SelectedPageSet != null;
            }
        }

        /// <summary>
        /// Opens the description dialog for an item; the callback passed to the dialog sets the
        /// property back to null.
        /// </summary>
        private void OnShowPageSetInfo(NewPageSetItemInfo pageSetItemInfo)
        {
            PageSetDescriptionDialogViewModel = new PageSetDescriptionDialogViewModel(pageSetItemInfo,
                () => PageSetDescriptionDialogViewModel = null);
        }

        /// <summary>
        /// Fills the instruction or error text from the provider and validation result. Without a
        /// provider it shows the instructions with the file extension and no error; with one it
        /// clears the instructions and maps the result to an error message.
        /// </summary>
        private async Task UpdateFileErrorText()
        {
            if (_localFileStreamProvider != null)
            {
                FileInstructionText = null;

                switch (_validationResult)
                {
                    case PageSetVersionValidationResult.Valid:
                        FileErrorText = null;
                        break;
                    case PageSetVersionValidationResult.Invalid:
                        FileErrorText = Strings.ImportPageSetCorruptFileError;
                        break;
                    case PageSetVersionValidationResult.NewerVersion:
                        // Stays null when the update service is missing or returns no version,
                        // which skips the device check below.
                        Version latestVersion = null;
                        // try to get the app update service, it may not be available
                        if (CoreIoc.Provider.TryResolve(out IAppUpdateService appUpdateService))
                        {
                            latestVersion = await appUpdateService.GetLatestVersionAsync(default);
                        }

                        // A known latest version that this device cannot install gives the
                        // deprecated-device message.
                        if (latestVersion != null && !BritezaDeviceHelper.CanUpdateDevice(latestVersion))
                        {
                            // deprecated device
                            FileErrorText = string.Format(
                                Strings.DeprecatedDeviceWarning, Strings.PageSet);
                        }
                        else if (!CoreIoc.Provider.Resolve<SnapAppStore>().CanShowStore)
                        {
                            // When the store cannot be shown the user gets a different message and
                            // the download button stays hidden.
                            FileErrorText = string.Format(
                                Strings.UpdateWithoutAppStoreWarning, Strings.PageSet);
                        }
                        else
                        {
                            FileErrorText = string.Format(
                                Strings.ImportPackageNewVersionRequiredFormat, Strings.PageSet);

                            // This is the only place that shows the download button; it is hidden
                            // again only when a stream provider is assigned.
                            ShowDownloadLatestVersionOfSnapButton = true;
                        }
                        break;
                }
            }
            else
            {
                FileInstructionText = string.Format(Strings.SelectPageSetFileFormat,
                    LocalUserService.PageSetFileExtension);
                FileErrorText = null;
            }
        }

        private static void SortPageSetGroupings<T>(List<T> groupings)
            where T : IBasePageSetGrouping
        {
            // Sorts in place by each group's culture name through CultureNameComparer with the
            // current locale; generic so it accepts both the bundled and the user grouping lists.
            groupings.Sort((group1, group2) =>
                CultureNameComparer.SortByCulture(
                    group1.CultureInfo.Name, group2.CultureInfo.Name,
                    null,
                    Localizer.Instance.CurrentLocale));
        }
    }
}
