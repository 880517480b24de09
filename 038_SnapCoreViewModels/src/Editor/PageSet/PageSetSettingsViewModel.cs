/*
 * View model for the page set settings editor, which keeps the chosen page set, its friendly name,
 * and its home and keyboard page ids in step with the current user. The constructor resolves the
 * user and dialog services, binds to the current user, subscribes to changes of `CurrentUser` so
 * it can rebind, and then localizes its texts. Binding contexts built from the two static
 * descriptions tie `PageSet` to the user's page set, and tie the name and page ids to that page
 * set. Setters write changes back to the user's page set or switch it. `ShowSubEditor` opens
 * pickers whose selection handlers store the chosen id and close the picker. `Dispose` releases
 * both binding contexts and the user subscription.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class PageSetSettingsViewModel :
        SnapViewModelBase,
        IParentEditorViewModel
    {
        /// <summary>
        /// Pairs this view model's `PageSet` with the user's `PageSet`; built once in the static
        /// constructor and shared by every instance.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetSettingsViewModel, IUser>
            UserBindingDescription;

        /// <summary>
        /// Pairs `FriendlyName`, `HomePageUniqueId` and `KeyboardPageUniqueId` with the page set's
        /// `FriendlyName`, `HomePageUniqueId` and `KeyboardPageId`.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetSettingsViewModel, EntityModel.PageSet>
            PageSetBindingDescription;

        private readonly IDialogPresenter _dialogPresenter;
        private readonly IUserService _userService;
        private IPageSetDescriptor _currentPageSet;
        /// <summary>
        /// Token for the `CurrentUser` subscription; it is disposed in `Dispose`.
        /// </summary>
        private IDisposable _currentUserSubscription;
        private IPageSetEditor _editor;
        private string _friendlyName;
        /// <summary>
        /// Filled lazily by the `GlobalSettings` property on first access.
        /// </summary>
        private IGlobalSettings _globalSettings;
        private Guid _homePageUniqueId;
        private Guid _keyboardPageUniqueId;
        /// <summary>
        /// Kept in a field so the dialog's close callback can hand the same instance back to
        /// `CloseDialog`.
        /// </summary>
        private NavigationTypeConflictDialogViewModel _navigationTypeConflictDialogViewModel;
        private EntityModel.PageSet _pageSet;
        /// <summary>
        /// Replaced whenever `PageSet` changes; the old context is disposed first so the previous
        /// page set is no longer bound here.
        /// </summary>
        private SimpleOneWayBindingContext<PageSetSettingsViewModel, EntityModel.PageSet> _pageSetBindingContext;
        /// <summary>
        /// Set in `BindToCurrentUser`; while it is null, `Localize` leaves `PageSetTitleText` null.
        /// </summary>
        private ILocalizedTextProvider _titleTextProvider;
        private SimpleOneWayBindingContext<PageSetSettingsViewModel, IUser> _userBindingContext;
        private string _title;
        private string _pageSetTitleText;
        private string _preferredPagesTitleText;
        private string _homePageTitleText;
        private string _keyboardPageTitleText;
        private string _currentPageSetTitle;
        /// <summary>
        /// Picker currently shown inside this editor, or null when none is open.
        /// </summary>
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// `Editor` is assigned while `SubEditorViewModel` is still null, so no picker is updated
        /// yet.
        /// </summary>
        public PageSetSettingsViewModel(IPageSetEditor editor)
        {
            Editor = editor;
            _userService = CoreIoc.Provider.Resolve<IUserService>();
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            // This call must come after the services are resolved, because it reads
            // `_userService`; it must also come before `Localize`, because it creates the
            // `_titleTextProvider` that `Localize` uses.
            BindToCurrentUser();

            _currentUserSubscription =
                _userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);

            Localize();
        }

        /// <summary>
        /// Resolves the settings service on first use and caches it, so the container is queried
        /// only once.
        /// </summary>
        private IGlobalSettings GlobalSettings => _globalSettings ?? (_globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>());

        /// <summary>
        /// Like the other text setters below, an ordinal equality check skips property-change
        /// notifications when the value is unchanged.
        /// </summary>
        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string PageSetTitleText
        {
            get => _pageSetTitleText;
            private set
            {
                if (string.Equals(_pageSetTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageSetTitleText = value;
                RaisePropertyChanged(nameof(PageSetTitleText));
            }
        }

        public string PreferredPagesTitleText
        {
            get => _preferredPagesTitleText;
            private set
            {
                if (string.Equals(_preferredPagesTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _preferredPagesTitleText = value;
                RaisePropertyChanged(nameof(PreferredPagesTitleText));
            }
        }

        public string HomePageTitleText
        {
            get => _homePageTitleText;
            private set
            {
                if (string.Equals(_homePageTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _homePageTitleText = value;
                RaisePropertyChanged(nameof(HomePageTitleText));
            }
        }

        public string KeyboardPageTitleText
        {
            get => _keyboardPageTitleText;
            private set
            {
                if (string.Equals(_keyboardPageTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _keyboardPageTitleText = value;
                RaisePropertyChanged(nameof(KeyboardPageTitleText));
            }
        }

        /// <summary>
        /// Changing the page set disposes the old binding context first. Setting null leaves no
        /// context at all, so the name and page ids keep their last values.
        /// </summary>
        public EntityModel.PageSet PageSet
        {
            get => _pageSet;
            set
            {
                if (Equals(_pageSet, value))
                {
                    return;
                }

                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;

                _pageSet = value;
                RaisePropertyChanged(nameof(PageSet));

                if (_pageSet == null)
                {
                    return;
                }

                _pageSetBindingContext = new SimpleOneWayBindingContext<PageSetSettingsViewModel,
                    EntityModel.PageSet>(this, _pageSet, PageSetBindingDescription, true);
            }
        }

        /// <summary>
        /// Setting a descriptor can switch the user's active page set in edit mode. This value also
        /// arrives from `BindToCurrentUser`, so the checks below keep that echo from switching the
        /// page set again.
        /// </summary>
        public IPageSetDescriptor CurrentPageSet
        {
            get => _currentPageSet;
            set
            {
                if (Equals(_currentPageSet, value))
                {
                    return;
                }

                this._currentPageSet = value;
                RaisePropertyChanged(nameof(CurrentPageSet));
                // Without a current user, the value is only stored and nothing is switched.
                if (_userService?.CurrentUser == null)
                {
                    return;
                }

                if (value == null && _userService.CurrentUser.PageSet == null)
                {
                    return;
                }

                // Same `UniqueId` as the user's page set, for example when `BindToCurrentUser`
                // passes the user's own descriptor, so no switch is made. A null value while the
                // user still has a page set falls through and is passed to `SetCurrentPageSet`.
                if (value != null && _userService.CurrentUser.PageSet != null &&
                    Equals(_userService.CurrentUser.PageSet.UniqueId, value.UniqueId))
                {
                    return;
                }

                _userService.CurrentUser.SetCurrentPageSet(value, PageSetMode.Edit);
                // Runs after the switch, so the conflict flag it reads reflects the newly selected
                // page set.
                CheckForNavigationTypeConflict();
            }
        }

        /// <summary>
        /// A new name recomputes `CurrentPageSetTitle` from the current page set's file path and
        /// the power user setting. The title is refreshed only here, not when `PageSet` or the
        /// setting changes alone.
        /// </summary>
        public string FriendlyName
        {
            get => _friendlyName;
            set
            {
                if (string.Equals(_friendlyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _friendlyName = value;
                RaisePropertyChanged(nameof(FriendlyName));
                CurrentPageSetTitle = 
                    CreatePageSetTitle(
                        _friendlyName, 
                        PageSet?.FilePath, 
                        GlobalSettings.PowerUser.IsEnabled);
            }
        }

        public string CurrentPageSetTitle
        {
            get => _currentPageSetTitle;
            private set
            {
                if (string.Equals(_currentPageSetTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentPageSetTitle = value;
                RaisePropertyChanged(nameof(CurrentPageSetTitle));
            }
        }

        /// <summary>
        /// `HomePageName` is derived from this id, so it is raised too. The id is written to the
        /// user's page set only when it differs, so a value that came from that page set through
        /// the binding is not written back.
        /// </summary>
        public Guid HomePageUniqueId
        {
            get => _homePageUniqueId;
            set
            {
                if (_homePageUniqueId == value)
                {
                    return;
                }

                _homePageUniqueId = value;
                RaisePropertyChanged(nameof(HomePageName));
                RaisePropertyChanged(nameof(HomePageUniqueId));
                if (_userService?.CurrentUser?.PageSet != null &&
                    _userService.CurrentUser.PageSet.HomePageUniqueId != _homePageUniqueId)
                {
                    _userService.CurrentUser.PageSet.HomePageUniqueId = _homePageUniqueId;
                }
            }
        }

        /// <summary>
        /// Null when there is no current user or page set; otherwise the page set looks the name up
        /// by id.
        /// </summary>
        public string HomePageName => _userService?.CurrentUser?.PageSet?.GetPageName(HomePageUniqueId);

        /// <summary>
        /// Same flow as `HomePageUniqueId`, but stored in the page set's `KeyboardPageId`.
        /// </summary>
        public Guid KeyboardPageUniqueId
        {
            get => _keyboardPageUniqueId;
            set
            {
                if (_keyboardPageUniqueId == value)
                {
                    return;
                }

                _keyboardPageUniqueId = value;
                RaisePropertyChanged(nameof(KeyboardPageName));
                RaisePropertyChanged(nameof(KeyboardPageUniqueId));
                if (_userService?.CurrentUser?.PageSet != null &&
                    _userService.CurrentUser.PageSet.KeyboardPageId != _keyboardPageUniqueId)
                {
                    _userService.CurrentUser.PageSet.KeyboardPageId = _keyboardPageUniqueId;
                }
            }
        }

        public string KeyboardPageName => _userService?.CurrentUser?.PageSet?.GetPageName(KeyboardPageUniqueId);

        /// <summary>
        /// Each field is nulled after disposal, so a second call finds nothing left to dispose.
        /// </summary>
        public void Dispose()
        {
            _userBindingContext?.Dispose();
            _userBindingContext = null;
            _pageSetBindingContext?.Dispose();
            _pageSetBindingContext = null;
            _currentUserSubscription?.Dispose();
            _currentUserSubscription = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A replaced editor is forwarded to an open picker through `TrySetPageSetEditor`; pickers
        /// created later receive `Editor` in their constructor.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                _editor = value;
                RaisePropertyChanged(nameof(Editor));

                var subViewModel = SubEditorViewModel;
                if (subViewModel == null)
                {
                    return;
                }

                subViewModel.TrySetPageSetEditor(value);
            }
        }

        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                {
                    return;
                }

                _subEditorViewModel = value;
                RaisePropertyChanged(nameof(SubEditorViewModel));
            }
        }

        /// <summary>
        /// Can be called again on culture change to refresh every text, including the open picker's
        /// texts.
        /// </summary>
        public void Localize()
        {
            Title = Strings.PageSetSettingsCategory_PageSet;
            PageSetTitleText = _titleTextProvider?.GetLocalizedText();
            PreferredPagesTitleText = Strings.PreferredPages;
            HomePageTitleText = Strings.HomePage;
            KeyboardPageTitleText = Strings.KeyboardPage;

            var subEditor = SubEditorViewModel;
            subEditor?.TryLocalize();
        }

        /// <summary>
        /// Replacing `SubEditorViewModel` closes the previous picker from this view model's side.
        /// Enum values not listed leave it unchanged.
        /// </summary>
        public void ShowSubEditor(PageSetSettingsSubEditorType subEditorType)
        {
            switch (subEditorType)
            {
                case PageSetSettingsSubEditorType.None:
                    SubEditorViewModel = null;
                    break;
                case PageSetSettingsSubEditorType.PageSet:
                    // The picker receives this view model and the names of `CurrentPageSet` and
                    // `PageSet`.
                    SubEditorViewModel = new PageSetPickerViewModel(
                        Editor, this, nameof(CurrentPageSet), nameof(PageSet));
                    break;
                case PageSetSettingsSubEditorType.HomePage:
                    // The current home page id is passed as the picker's initial selection.
                    var homePagePickerViewModel =
                        new PagePickerViewModel(
                                Editor,
                                "HomePageTitle",
                                nameof(PageSet),
                                _homePageUniqueId,
                                false)
                        { ClearSelectionOnSearch = false };
                    homePagePickerViewModel.Subscribe(OnHomePageSelectionChanged);
                    SubEditorViewModel = homePagePickerViewModel;
                    break;
                case PageSetSettingsSubEditorType.KeyboardPage:
                    var keyboardPagePickerViewModel =
                        new PagePickerViewModel(
                                Editor,
                                "KeyboardPageTitle",
                                nameof(PageSet),
                                _keyboardPageUniqueId,
                                false)
                        { ClearSelectionOnSearch = false };
                    keyboardPagePickerViewModel.Subscribe(OnKeyboardPageSelectionChanged);
                    SubEditorViewModel = keyboardPagePickerViewModel;
                    break;
            }
        }

        /// <summary>
        /// Assumes the open sub-editor is still the home page picker. An empty selection, for
        /// example after the selection is cleared, is ignored.
        /// </summary>
        private void OnHomePageSelectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            var viewModel = (PagePickerViewModel)SubEditorViewModel;
            var lockablePageInfo = viewModel.SelectedPages.FirstOrDefault();
            if (lockablePageInfo != null)
            {
                // The handler unsubscribes before storing the id, so later changes on the
                // discarded picker no longer reach this method.
                viewModel.UnSubscribe(OnHomePageSelectionChanged);
                HomePageUniqueId = lockablePageInfo.PageUniqueId;
                SubEditorViewModel = null;
            }
        }

        /// <summary>
        /// Mirrors `OnHomePageSelectionChanged` for the keyboard page picker.
        /// </summary>
        private void OnKeyboardPageSelectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            var viewModel = (PagePickerViewModel)SubEditorViewModel;
            var lockablePageInfo = viewModel.SelectedPages.FirstOrDefault();
            if (lockablePageInfo != null)
            {
                viewModel.UnSubscribe(OnKeyboardPageSelectionChanged);
                KeyboardPageUniqueId = lockablePageInfo.PageUniqueId;
                SubEditorViewModel = null;
            }
        }

        /// <summary>
        /// Any change to `CurrentUser` rebinds everything, regardless of the event arguments.
        /// </summary>
        private void OnCurrentUserChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            BindToCurrentUser();
        }

        /// <summary>
        /// The old context is disposed first. With no current user, the method returns after that,
        /// and `CurrentPageSet` and `_titleTextProvider` keep their earlier values.
        /// </summary>
        private void BindToCurrentUser()
        {
            _userBindingContext?.Dispose();
            _userBindingContext = null;

            if (_userService?.CurrentUser == null)
            {
                return;
            }

            _userBindingContext = new SimpleOneWayBindingContext<PageSetSettingsViewModel,
                IUser>(this, _userService.CurrentUser, UserBindingDescription, true);

            // The user's own descriptor has a matching `UniqueId`, so the `CurrentPageSet` setter
            // stores it without calling `SetCurrentPageSet`.
            CurrentPageSet = _userService.CurrentUser.PageSet?.GetDescriptor();

            // Only the provider is replaced here; `PageSetTitleText` picks up the new user on the
            // next `Localize` call.
            _titleTextProvider = new UsersPageSetTextLocalizer(_userService.CurrentUser.Descriptor);
        }

        /// <summary>
        /// Shows a dialog only when the user reports a navigation type conflict. The dialog's
        /// callback closes that same instance and clears the field.
        /// </summary>
        private void CheckForNavigationTypeConflict()
        {
            if (_userService.CurrentUser.NavigationTypeInConflict)
            {
                _navigationTypeConflictDialogViewModel = new NavigationTypeConflictDialogViewModel(
                    _userService.CurrentUser.PageSet, () =>
                    {
                        _dialogPresenter.CloseDialog(_navigationTypeConflictDialogViewModel);
                        _navigationTypeConflictDialogViewModel = null;
                    });
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_navigationTypeConflictDialogViewModel, null));
            }
        }

        /// <summary>
        /// Example: title "Core", path "/home/u/sets/core.x" and home folder "/home/u" give "Core -
        /// ~/sets/core.x". With power user off, or a blank path, only the title is returned.
        /// </summary>
        private static string CreatePageSetTitle(
            string pageSetTitle, 
            string pageSetFilePath,
            bool powerUserEnabled)
        {
            string fullTitle = pageSetTitle;
            if (powerUserEnabled && !string.IsNullOrWhiteSpace(pageSetFilePath))
            {
                string homeFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                string enhancedPageSetFilePath = pageSetFilePath;
                // The home folder prefix is matched with an ordinal, case-sensitive test.
                if (pageSetFilePath.StartsWith(homeFolder, StringComparison.Ordinal))
                {
                    enhancedPageSetFilePath = "~" + pageSetFilePath.Substring(homeFolder.Length);
                }

                fullTitle = $"{fullTitle} - {enhancedPageSetFilePath}";
            }

            return fullTitle;
        }

        /// <summary>
        /// Runs once per type, before any instance exists, so the shared descriptions are ready for
        /// every constructor and setter.
        /// </summary>
        static PageSetSettingsViewModel()
        {
            var userBindingDescription = new SimpleOneWayBindingDescription<PageSetSettingsViewModel, IUser>();
            userBindingDescription.Add(vm => vm.PageSet, m => m.PageSet);
            UserBindingDescription = userBindingDescription;

            var pageSetBindingDescription = new SimpleOneWayBindingDescription<PageSetSettingsViewModel, EntityModel.PageSet>();
            pageSetBindingDescription.Add(vm => vm.FriendlyName, m => m.FriendlyName);
            pageSetBindingDescription.Add(vm => vm.HomePageUniqueId, m => m.HomePageUniqueId);
            pageSetBindingDescription.Add(vm => vm.KeyboardPageUniqueId, m => m.KeyboardPageId);
            PageSetBindingDescription = pageSetBindingDescription;
        }

        /// <summary>
        /// Holds the user descriptor and formats on each call, so the text follows the requested
        /// culture and the user's current friendly name.
        /// </summary>
        private class UsersPageSetTextLocalizer : ILocalizedTextProvider
        {
            private readonly IUserDescriptor _user;

            public UsersPageSetTextLocalizer(IUserDescriptor user)
            {
                _user = user;
            }

            public string GetLocalizedText(CultureInfo culture = null)
            {
                // A null culture falls back to the culture of the `Strings` resources.
                culture = culture ?? Strings.Culture;
                var format = Localizer.Instance.Localize("UsersPageSetFormat", culture);
                // The user's friendly name is the only argument given to the localized format.
                return string.Format(format, _user.FriendlyName);
            }
        }
    }
}
