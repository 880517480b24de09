/*
 * Presents a voice picker: it builds categories of installed, account, personal, online,
 * downloadable, purchasable and native voices, and lets the user search and filter them. The root
 * instance loads installed voices asynchronously, builds its categories on the main thread, then
 * fetches remote voice lists and splits them into downloadable (licensed engine) and purchasable
 * sets. Sub-pages are further instances made through the private constructor, and each shows one
 * category object owned by the root. Search text is debounced, while gender and age filters apply
 * at once. Both produce header-grouped results drawn from every root category. Install, uninstall
 * and connection events are subscribed while the root lives and removed in Dispose.
 */
using System;
using System.Collections;
using Snap.Core.Common;
using MvvmCross.Commands;
using Snap.Core.Utilities;
using Microsoft.Extensions.Logging;
using Snap.Core.Locale;
using Briteza.Tts;
using Snap.Core.Ioc;
using Briteza.Device;
using Snap.Core.Services.Impl;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Snap.Core.EntityModel;
using Snap.Core.DataModel;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using System.Globalization;
using Snap.Core.Tts;
using Snap.Core.MixPanel;
using Snap.Core.ViewModels.MixPanel;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// The public constructor creates the root picker, and the private constructor creates
    /// sub-pages that reuse the parent's category objects. Only the root subscribes to voice
    /// install and connection events and disposes the categories.
    /// </summary>
    public sealed class VoicePickerViewModel
        : LocalizablePropertyViewModel<TtsVoiceInfo>
        , IParentEditorViewModel
    {
        /// <summary>
        /// Read only when choosing the header text key for the purchasable categories.
        /// </summary>
        private readonly Briteza.Device.OperatingSystem _os;
        /// <summary>
        /// Either the culture passed to the public constructor or Strings.Culture; the private
        /// constructor leaves it null.
        /// </summary>
        private readonly CultureInfo _primaryCulture;
        private readonly VoiceViewType _viewType;
        /// <summary>
        /// Preview rate and volume are forwarded to the categories that list installed voices;
        /// sub-pages leave both null.
        /// </summary>
        private readonly float? _voicePreviewRate;
        private readonly float? _voicePreviewVolume;
        private readonly Microsoft.Extensions.Logging.ILogger _logger =
            CoreIoc.Provider.Resolve<Microsoft.Extensions.Logging.ILogger<VoicePickerViewModel>>();
        private readonly IVoicePreviewService _previewService = CoreIoc.Provider.Resolve<IVoicePreviewService>();
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        private IPageSetEditor _editor;
        private readonly IMixPanelService _mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
        /// <summary>
        /// Null when the owner yields no analytics context, in which case the picker-opened event
        /// is not tracked.
        /// </summary>
        private readonly MixPanelVoicePickerContext? _mixPanelContext;
        /// <summary>
        /// Filled through the out parameter of TrackVoicePickerOpened and passed again to
        /// TrackVoiceSelected when the picker is disposed.
        /// </summary>
        private MixPanelVoicePickerState _mixPanelState;
        private readonly ITtsEngineRegistry _ttsEngineRegistry = CoreIoc.Provider.Resolve<ITtsEngineRegistry>();
        /// <summary>
        /// The displayed list. It is a subset of _allVoiceCategories and leaves out the
        /// other-locale and native categories, which are reached through their own pages.
        /// </summary>
        private IEnumerable<VoiceCategory> _voiceCategories;
        private string _searchText = string.Empty;
        /// <summary>
        /// The latest pending debounce; its identity is compared later to drop refreshes that a
        /// newer keystroke has replaced.
        /// </summary>
        private CancellationTokenSource _searchDebounceCts;
        /// <summary>
        /// Null whenever IsSearching is false or no category source exists yet.
        /// </summary>
        private IReadOnlyList<IGrouping<string, VoicePickerItemInfoBase>> _searchResults;
        private readonly ILanguageDisplayNameProvider _displayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
        /// <summary>
        /// At most one gender and one age filter are active at a time; the bool fields below mirror
        /// them for the toggle bindings.
        /// </summary>
        private VoiceGender? _activeGenderFilter;
        private VoiceAge? _activeAgeFilter;
        private bool _maleFilterActive;
        private bool _femaleFilterActive;
        private bool _childFilterActive;
        private bool _teenFilterActive;
        private bool _adultFilterActive;
        private string _deleteLabel;
        private string _purchaseLabel;
        private string _searchPlaceholder;
        private string _maleLabel;
        private string _femaleLabel;
        private string _childLabel;
        private string _teenLabel;
        private string _adultLabel;
        private string _noSearchResultsLabel;
        private readonly ITtsMngr _ttsManager = CoreIoc.Provider.Resolve<ITtsMngr>();
        private readonly IEditingContextService _editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
        private ICommand _showStorePurchasesCommand;
        private VoiceEngineStoreViewModel _voiceEngineStoreViewModel;
        private IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        /// <summary>
        /// Starts true and becomes false only after a failed remote fetch, which lets the
        /// connection handler start one retry.
        /// </summary>
        private bool _serverAvailable = true;
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// Category objects owned by the root instance; sub-pages read them through _parentInstance
        /// and must not dispose them.
        /// </summary>
        private InstalledVoiceCategory _installedVoiceCategory;
        private DownloadableWelderiaMovVoiceAccountVoicesCategory _welderiaMovVoiceAccountCategory;
        private PersonalVoicesCategory _personalVoicesCategory;
        private OnlineVoicesCategory _onlineVoicesCategory;
        private DownloadableVoicesCurrentLocaleCategory _downloadableVoicesCurrentLocaleCategory;
        private DownloadableVoicesOtherLocalesCategory _downloadableVoicesOtherLocalesCategory;
        private PurchasableVoicesCurrentLocaleCategory _purchasableVoicesCurrentLocaleCategory;
        private PurchasableVoicesOtherLocalesCategory _purchasableVoicesOtherLocalesCategory;
        private NativeVoicesLinkCategory _nativeVoicesLinkCategory;
        private NativeVoicesCategory _nativeVoicesCategory;
        /// <summary>
        /// Every category the root built, including hidden ones; used for search, install events
        /// and localization. It stays null in sub-pages and until the root has finished building.
        /// </summary>
        private VoiceCategory[] _allVoiceCategories;
        /// <summary>
        /// Non-null only while a remote fetch is running, so Dispose can cancel it.
        /// </summary>
        private CancellationTokenSource _downloadableVoicesCts;
        /// <summary>
        /// Cached lists let Localize and the search placeholder rebuild without another remote
        /// call. The downloadable and purchasable lists are set only after a successful fetch.
        /// </summary>
        private IReadOnlyList<TtsVoiceInfo> _cachedInstalledVoices;
        private IReadOnlyList<DownloadableTtsVoiceInfo> _cachedDownloadableVoices;
        private IReadOnlyList<DownloadableTtsVoiceInfo> _cachedPurchasableVoices;
        /// <summary>
        /// Builds a sub-page on the parent's owner and property. The parent reference must be
        /// stored before CreateVoiceCategories runs, because that call reads the parent's category
        /// fields. Culture, preview settings and analytics context are not copied.
        /// </summary>
        private VoicePickerViewModel(VoicePickerViewModel parentViewModel, string titleTextKey, string parentTitleTextKey, VoiceViewType viewType)
            : base(parentViewModel._propertyOwner, parentViewModel._propertyInfo.Name, titleTextKey, parentTitleTextKey)
        {
            _os = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
            _parentInstance = parentViewModel;
            _viewType = viewType;

            // A sub-page with the Root type would start its own asynchronous build, so it is
            // rejected; the parent reference has already been stored by this point.
            if (_viewType == VoiceViewType.Root)
            {
                throw new ArgumentException("This constructor should not be used for the root voice picker", nameof(viewType));
            }

            // The sub-page works against the same page-set editor as its parent.
            Editor = parentViewModel.Editor;

            // Unsubscribed in Dispose for both root and sub-pages.
            _editingContextService.EditingContextAboutToChange += OnEditingContextAboutToChange;

            ShowStorePurchasesCommand = new MvxCommand(OnShowStorePurchases);

            // Runs before the categories exist. The cached lists are still null, so only the
            // labels and the placeholder are set.
            Localize();
            CreateVoiceCategories(validateWelderiaMov: false);
        }

        /// <summary>
        /// Null for the root instance; sub-pages read their single category from it.
        /// </summary>
        private VoicePickerViewModel _parentInstance;

        /// <summary>
        /// Creates the root picker, and the view type defaults to Root because the field is never
        /// assigned here. The editor, culture and preview settings are passed through to categories
        /// built later.
        /// </summary>
        public VoicePickerViewModel(
            SnapViewModelBase ownerInstance,
            string voiceProperty,
            IPageSetEditor editor,
            string titleTextKey,
            string parentTitleTextKey,
            CultureInfo primaryCulture = null,
            float? voicePreviewRate = default,
            float? voicePreviewVolume = default)
            : base(ownerInstance, voiceProperty, titleTextKey, parentTitleTextKey)
        {
            _os = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
            Editor = editor;
            _mixPanelContext = MixPanelVoicePickerContextResolver.FromOwner(ownerInstance, _logger);
            // Without an explicit culture, the current UI string culture decides which voices
            // count as current-locale.
            _primaryCulture = primaryCulture ?? Strings.Culture;
            _voicePreviewRate = voicePreviewRate;
            _voicePreviewVolume = voicePreviewVolume;

            _editingContextService.EditingContextAboutToChange += OnEditingContextAboutToChange;

            ShowStorePurchasesCommand = new MvxCommand(OnShowStorePurchases);

            Localize();
            // For the root this only starts the asynchronous build. VoiceCategories stays null
            // until the main-thread part of that build finishes.
            CreateVoiceCategories(validateWelderiaMov: false);
        }

        #region Bindings

        /// <summary>
        /// The change check is by reference for the arrays assigned here, so every rebuild raises a
        /// notification.
        /// </summary>
        public IEnumerable<VoiceCategory> VoiceCategories
        {
            get => _voiceCategories;
            private set
            {
                if (Equals(_voiceCategories, value))
                {
                    return;
                }
                _voiceCategories = value;
                RaisePropertyChanged(() => VoiceCategories);
            }
        }

        /// <summary>
        /// The current search text. Bound by the shared search panel control.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // The first check catches identical strings. The second catches null when the
                // current text is already empty: for example, "" and null differ here, but null
                // normalizes to "" and returns below.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                var normalized = value ?? string.Empty;
                if (string.Equals(_searchText, normalized, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = normalized;
                // IsSearching and HasNoSearchResults update at once, but SearchResults changes
                // only after the debounce. For about 250 ms HasNoSearchResults is computed against
                // the previous results: typing "a" into an empty box makes it true until the
                // refresh runs.
                RaisePropertyChanged(() => IsSearching);
                RaisePropertyChanged(() => HasNoSearchResults);
                RaisePropertyChanged(nameof(SearchText));

                DebounceRefreshSearchResults();
            }
        }

        /// <summary>
        /// True when the user has typed something or activated a gender/age filter.
        /// While true, the view shows <see cref="SearchResults"/> in place of the
        /// standard category list. Both sources are consumed by the View so it can
        /// toggle between the two <c>ItemsControl</c>s.
        /// </summary>
        public bool IsSearching => !string.IsNullOrWhiteSpace(_searchText)
            || _activeGenderFilter.HasValue
            || _activeAgeFilter.HasValue;

        /// <summary>
        /// The filtered voice rows grouped by their category header. Non-null only
        /// while <see cref="IsSearching"/> is true. Exposed as a collection of
        /// groupings so the View can bind an <c>ItemsControl</c> with a nested
        /// <c>ItemsControl.ItemsSource="{Binding Items}"</c> per group.
        /// </summary>
        public IReadOnlyList<IGrouping<string, VoicePickerItemInfoBase>> SearchResults => _searchResults;

        /// <summary>
        /// True when the user is searching/filtering and no voice matched. Drives
        /// the "no results" helper block.
        /// </summary>
        public bool HasNoSearchResults => IsSearching
            && (_searchResults == null || _searchResults.Count == 0);

        /// <summary>
        /// The notification is raised even when the value is unchanged, so a toggle stays in step
        /// with the field. UpdateGenderFilter makes the male and female toggles exclusive.
        /// </summary>
        public bool MaleFilterActive
        {
            get => _maleFilterActive;
            set
            {
                if (_maleFilterActive != value)
                {
                    UpdateGenderFilter(VoiceGender.Male, value);
                }
                RaisePropertyChanged(() => MaleFilterActive);
            }
        }

        public bool FemaleFilterActive
        {
            get => _femaleFilterActive;
            set
            {
                if (_femaleFilterActive != value)
                {
                    UpdateGenderFilter(VoiceGender.Female, value);
                }
                RaisePropertyChanged(() => FemaleFilterActive);
            }
        }

        public bool ChildFilterActive
        {
            get => _childFilterActive;
            set
            {
                if (_childFilterActive != value)
                {
                    UpdateAgeFilter(VoiceAge.Child, value);
                }
                RaisePropertyChanged(() => ChildFilterActive);
            }
        }

        public bool TeenFilterActive
        {
            get => _teenFilterActive;
            set
            {
                if (_teenFilterActive != value)
                {
                    UpdateAgeFilter(VoiceAge.Teen, value);
                }
                RaisePropertyChanged(() => TeenFilterActive);
            }
        }

        public bool AdultFilterActive
        {
            get => _adultFilterActive;
            set
            {
                if (_adultFilterActive != value)
                {
                    UpdateAgeFilter(VoiceAge.Adult, value);
                }
                RaisePropertyChanged(() => AdultFilterActive);
            }
        }

        /// <summary>
        /// Activating one gender sets it as the single filter and clears the other toggle. For
        /// example, with Female active, setting Male true sets the filter to Male, sets the male
        /// flag and clears the female flag, each with its own notification. Deactivating clears
        /// both flags only if that gender is the active one. The refresh runs at once and is not
        /// debounced.
        /// </summary>
        private void UpdateGenderFilter(VoiceGender gender, bool active)
        {
            if (active)
            {
                _activeGenderFilter = gender;
                SetFilterFlag(ref _maleFilterActive, gender == VoiceGender.Male, nameof(MaleFilterActive));
                SetFilterFlag(ref _femaleFilterActive, gender == VoiceGender.Female, nameof(FemaleFilterActive));
            }
            else if (_activeGenderFilter == gender)
            {
                _activeGenderFilter = null;
                SetFilterFlag(ref _maleFilterActive, false, nameof(MaleFilterActive));
                SetFilterFlag(ref _femaleFilterActive, false, nameof(FemaleFilterActive));
            }

            RefreshSearchResults();
        }

        /// <summary>
        /// Works the same way as the gender filter across the three ages: activating Teen clears
        /// Child and Adult, and deactivating an age that is not the active one leaves the filter
        /// unchanged.
        /// </summary>
        private void UpdateAgeFilter(VoiceAge age, bool active)
        {
            if (active)
            {
                _activeAgeFilter = age;
                SetFilterFlag(ref _childFilterActive, age == VoiceAge.Child, nameof(ChildFilterActive));
                SetFilterFlag(ref _teenFilterActive, age == VoiceAge.Teen, nameof(TeenFilterActive));
                SetFilterFlag(ref _adultFilterActive, age == VoiceAge.Adult, nameof(AdultFilterActive));
            }
            else if (_activeAgeFilter == age)
            {
                _activeAgeFilter = null;
                SetFilterFlag(ref _childFilterActive, false, nameof(ChildFilterActive));
                SetFilterFlag(ref _teenFilterActive, false, nameof(TeenFilterActive));
                SetFilterFlag(ref _adultFilterActive, false, nameof(AdultFilterActive));
            }

            RefreshSearchResults();
        }

        /// <summary>
        /// Writes the backing field directly, so the public setter's own update logic does not run
        /// again. The notification is raised only on a real change.
        /// </summary>
        private void SetFilterFlag(ref bool filterField, bool value, string propertyName)
        {
            if (filterField == value)
            {
                return;
            }
            filterField = value;
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Cancels any pending debounced refresh and schedules a new one after a
        /// short delay. Lets the user type quickly without rebuilding the list
        /// on every keystroke.
        /// </summary>
        private void DebounceRefreshSearchResults()
        {
            CancelSearchDebounce();
            var cts = new CancellationTokenSource();
            _searchDebounceCts = cts;
            DebounceRefreshSearchResultsAsync(cts).FireAndForget(_logger);
        }

        private async Task DebounceRefreshSearchResultsAsync(CancellationTokenSource debounceCts)
        {
            try
            {
                // Cancellation here comes from CancelSearchDebounce, from either a newer keystroke
                // or Dispose, and ends the refresh silently.
                await Task.Delay(250, debounceCts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            InvokeOnMainThread(() =>
            {
                // A delay can finish just before it is cancelled. The reference check still drops
                // the refresh when a newer source has replaced this one or Dispose has cleared the
                // field to null.
                if (!ReferenceEquals(_searchDebounceCts, debounceCts))
                {
                    return;
                }
                RefreshSearchResults();
            });
        }

        /// <summary>
        /// Recomputes <see cref="SearchResults"/> from the current
        /// <see cref="VoiceCategories"/> snapshot using the active text and
        /// gender/age filters. Each result keeps the category header it came from
        /// so the view can render group dividers between matched rows.
        /// </summary>
        private void RefreshSearchResults()
        {
            var queryText = _searchText.Trim();
            IEnumerable<VoiceCategory> source = _allVoiceCategories ?? VoiceCategories;
            if (!IsSearching || source == null)
            {
                _searchResults = null;
            }
            else
            {
                var queryTokens = VoiceSearchMatcher.Tokenize(queryText);
                _searchResults = source
                    .GroupBy(c => c.HeaderText)
                    .Select(categoryGroup => new SearchResultGrouping(
                        categoryGroup.Key,
                        categoryGroup
                            .SelectMany(c => c.OfType<InstalledOrDownloadableVoicePickerItemBase>())
                            .Where(v =>
                                VoiceSearchMatcher.Matches(queryTokens, v.SearchableTerms) &&
                                (!_activeGenderFilter.HasValue || _activeGenderFilter.Value == v.Gender) &&
                                (!_activeAgeFilter.HasValue || _activeAgeFilter.Value == v.Age))
                            .Cast<VoicePickerItemInfoBase>()
                            .ToList()))
                    .Where(group => group.Count > 0)
                    .Cast<IGrouping<string, VoicePickerItemInfoBase>>()
                    .ToList();
            }

            // All three notifications are raised on every call, even when the results did not
            // change.
            RaisePropertyChanged(() => IsSearching);
            RaisePropertyChanged(() => SearchResults);
            RaisePropertyChanged(() => HasNoSearchResults);
        }

        private void CancelSearchDebounce()
        {
            // The source is cancelled before it is disposed, so a pending Task.Delay ends with
            // cancellation. Setting the field to null makes any callback already queued fail its
            // reference check.
            _searchDebounceCts?.Cancel();
            _searchDebounceCts?.Dispose();
            _searchDebounceCts = null;
        }

        /// <summary>
        /// Lightweight IGrouping implementation so the search results can carry the
        /// category header alongside its filtered voices.
        /// </summary>
        private sealed class SearchResultGrouping : IGrouping<string, VoicePickerItemInfoBase>
        {
            /// <summary>
            /// The list is held as passed, not copied.
            /// </summary>
            private readonly List<VoicePickerItemInfoBase> _items;

            public SearchResultGrouping(string key, List<VoicePickerItemInfoBase> items)
            {
                Key = key;
                _items = items ?? new List<VoicePickerItemInfoBase>();
            }

            public string Key { get; }
            public int Count => _items.Count;
            public IEnumerator<VoicePickerItemInfoBase> GetEnumerator() => _items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Each label property below uses an ordinal comparison and raises a notification only when
        /// the text changes; all of them are set from Localize.
        /// </summary>
        public string DeleteLabel
        {
            get => _deleteLabel;
            private set
            {
                if (string.Equals(_deleteLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deleteLabel = value;
                RaisePropertyChanged(() => DeleteLabel);
            }
        }

        public string PurchaseLabel
        {
            get => _purchaseLabel;
            private set
            {
                if (string.Equals(_purchaseLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _purchaseLabel = value;
                RaisePropertyChanged(() => PurchaseLabel);
            }
        }

        public string SearchPlaceholder
        {
            get => _searchPlaceholder;
            private set
            {
                if (string.Equals(_searchPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchPlaceholder = value;
                RaisePropertyChanged(() => SearchPlaceholder);
            }
        }

        public string MaleLabel
        {
            get => _maleLabel;
            private set
            {
                if (string.Equals(_maleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _maleLabel = value;
                RaisePropertyChanged(() => MaleLabel);
            }
        }

        public string FemaleLabel
        {
            get => _femaleLabel;
            private set
            {
                if (string.Equals(_femaleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _femaleLabel = value;
                RaisePropertyChanged(() => FemaleLabel);
            }
        }

        public string ChildLabel
        {
            get => _childLabel;
            private set
            {
                if (string.Equals(_childLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _childLabel = value;
                RaisePropertyChanged(() => ChildLabel);
            }
        }

        public string TeenLabel
        {
            get => _teenLabel;
            private set
            {
                if (string.Equals(_teenLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _teenLabel = value;
                RaisePropertyChanged(() => TeenLabel);
            }
        }

        public string AdultLabel
        {
            get => _adultLabel;
            private set
            {
                if (string.Equals(_adultLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _adultLabel = value;
                RaisePropertyChanged(() => AdultLabel);
            }
        }

        public string NoSearchResultsLabel
        {
            get => _noSearchResultsLabel;
            private set
            {
                if (string.Equals(_noSearchResultsLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _noSearchResultsLabel = value;
                RaisePropertyChanged(() => NoSearchResultsLabel);
            }
        }

        /// <summary>
        /// Assigned once in each constructor; it opens the store dialog through
        /// OnShowStorePurchases.
        /// </summary>
        public ICommand ShowStorePurchasesCommand
        {
            get => _showStorePurchasesCommand;
            private set
            {
                if (Equals(_showStorePurchasesCommand, value))
                {
                    return;
                }
                _showStorePurchasesCommand = value;
                RaisePropertyChanged(() => ShowStorePurchasesCommand);
            }
        }

        /// <summary>
        /// Non-null exactly while the store dialog opened by this picker is showing, which blocks a
        /// second dialog.
        /// </summary>
        private VoiceEngineStoreViewModel VoiceEngineStoreViewModel
        {
            get => _voiceEngineStoreViewModel;
            set
            {
                if (Equals(_voiceEngineStoreViewModel, value))
                {
                    return;
                }

                _voiceEngineStoreViewModel = value;
                RaisePropertyChanged(() => VoiceEngineStoreViewModel);
            }
        }

        /// <summary>
        /// Gets or sets the sub editor view model.
        /// </summary>
        /// <value>The sub editor view model.</value>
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
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        /// <summary>
        /// A new editor is also pushed to the open sub-page through TrySetPageSetEditor.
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
                RaisePropertyChanged(() => Editor);
                SubEditorViewModel?.TrySetPageSetEditor(value);
            }
        }

        /// <summary>
        /// Order matters. Cached remote lists are fed back into the downloadable and purchasable
        /// categories before those categories localize. Then every category in _allVoiceCategories
        /// localizes, and the items of the personal and online categories are localized directly.
        /// Active search results are rebuilt so group headers pick up the new text, and the
        /// sub-page is localized last. In sub-pages and before the root build, the category steps
        /// are skipped because their fields are null.
        /// </summary>
        public override void Localize()
        {
            DeleteLabel = Strings.GenericDelete;
            PurchaseLabel = Strings.PurchaseVoicesHeader2;
            MaleLabel = Strings.VoiceGender_Male;
            FemaleLabel = Strings.VoiceGender_Female;
            ChildLabel = Strings.VoiceAge_Child;
            TeenLabel = Strings.VoiceAge_Teen;
            AdultLabel = Strings.VoiceAge_Adult;
            NoSearchResultsLabel = Strings.NoVoicesForFilter;
            UpdateSearchPlaceholder();

            // The hardcoded voices (e.g. Welderia MOV) will not get re-created when switching
            // languages so we need to post-process them manually.
            if (_cachedDownloadableVoices is not null)
            {
                // Reached only after a successful fetch, since both the downloadable and
                // purchasable caches are set together then.
                _downloadableVoicesCurrentLocaleCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedDownloadableVoices);
                _downloadableVoicesOtherLocalesCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedDownloadableVoices);
                _purchasableVoicesCurrentLocaleCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedPurchasableVoices);
                _purchasableVoicesOtherLocalesCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedPurchasableVoices);
            }

            if (_allVoiceCategories != null)
            {
                foreach (var category in _allVoiceCategories)
                {
                    category.Localize();
                }
            }

            if (_personalVoicesCategory != null)
            {
                foreach (var item in _personalVoicesCategory)
                {
                    item.Localize();
                }
            }

            if (_onlineVoicesCategory != null)
            {
                foreach (var item in _onlineVoicesCategory)
                {
                    item.Localize();
                }
            }

            // Re-localize the active search results so rows currently matching the
            // filter follow any live-language change too.
            if (IsSearching)
            {
                // Results are grouped by HeaderText, so groups built before the language change
                // would keep the old headers.
                RefreshSearchResults();
            }

            // The sub-editor hasn't been re-localized, so we need to force it manually.
            SubEditorViewModel?.TryLocalize();

            base.Localize();
        }

        #endregion

        /// <summary>
        /// Tracks the final Value, stops any preview and cancels a pending search refresh for every
        /// instance. Only the root unsubscribes from engine and connection events, cancels the
        /// remote fetch and disposes the categories it owns, because sub-pages show those same
        /// objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Track the value that was in effect when the picker closed.
                _mixPanelService.TrackVoiceSelected(_logger, _mixPanelState, Value, _ttsEngineRegistry);

                _previewService.StopSpeaking();

                CancelSearchDebounce();

                // Do not dispose sub-viewmodels, these methods are accessed from the root instance
                if (_viewType == VoiceViewType.Root)
                {
                    _ttsManager.VoiceInstalled -= OnVoiceInstalled;
                    _ttsManager.VoiceUninstalled -= OnVoiceUninstalled;
                    _connectionService.StatusChanged -= OnWebConnectionStatusChanged;

                    // Cancel remote calls
                    _downloadableVoicesCts?.Cancel();
                    _downloadableVoicesCts?.Dispose();
                    _downloadableVoicesCts = null;

                    _installedVoiceCategory?.Dispose();
                    _installedVoiceCategory = null;

                    _personalVoicesCategory?.Dispose();
                    _personalVoicesCategory = null;

                    _onlineVoicesCategory?.Dispose();
                    _onlineVoicesCategory = null;

                    _downloadableVoicesCurrentLocaleCategory?.Dispose();
                    _downloadableVoicesCurrentLocaleCategory = null;

                    _downloadableVoicesOtherLocalesCategory?.Dispose();
                    _downloadableVoicesOtherLocalesCategory = null;

                    _nativeVoicesLinkCategory?.Dispose();
                    _nativeVoicesLinkCategory = null;

                    _nativeVoicesCategory?.Dispose();
                    _nativeVoicesCategory = null;
                }

                _editingContextService.EditingContextAboutToChange -= OnEditingContextAboutToChange;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// CanUninstall is first recomputed for every installed item. The item equivalent to the
        /// new Value is then also marked non-uninstallable, whether or not the current user's
        /// voices already include it. The predicate only matches InstalledVoicePickerItemInfo
        /// items, so the cast succeeds whenever an item is found.
        /// </summary>
        protected override void OnValueChanged()
        {
            // Update items to reflect that the current item can't be uninstalled
            // - Installed voices
            UpdateCanUninstall();

            var currentItem = (InstalledVoicePickerItemInfo)_installedVoiceCategory?.FirstOrDefault(item => (item as InstalledVoicePickerItemInfo)?.AsTtsVoiceInfo().IsEquivalent(Value) ?? false);
            if (currentItem != null)
            {
                currentItem.CanUninstall = false;
            }
        }

        /// <summary>
        /// A voice can be uninstalled only when no voice of the current user is equivalent to it
        /// and the TTS manager allows it. Does nothing before the root build has created the
        /// installed category.
        /// </summary>
        private void UpdateCanUninstall()
        {
            // Disable uninstall button for voice items that are used by a user profile
            // - Installed voices
            if (_installedVoiceCategory != null)
            {
                var installedVoices = _userService.CurrentUser.GetAllVoices();
                foreach (var item in _installedVoiceCategory)
                {
                    if (item is InstalledVoicePickerItemInfo voiceInfo)
                    {
                        var ttsVoiceInfo = voiceInfo.AsTtsVoiceInfo();
                        var isVoiceInUse = installedVoices.Any(voice => voice.Info.IsEquivalent(ttsVoiceInfo));
                        voiceInfo.CanUninstall = !isVoiceInUse && _ttsManager.CanUninstallVoice(ttsVoiceInfo);
                    }
                }
            }
        }

        /// <summary>
        /// The hide callback is passed in so the store can close itself through
        /// OnHideStorePurchases.
        /// </summary>
        private void OnShowStorePurchases()
        {
            if (VoiceEngineStoreViewModel != null)
            {
                return;
            }

            VoiceEngineStoreViewModel = new VoiceEngineStoreViewModel(OnHideStorePurchases);

            CoreIoc.Provider.Resolve<IDialogPresenter>().ShowDialog(new StandardDialogInfo(VoiceEngineStoreViewModel));
        }

        private void OnHideStorePurchases()
        {
            // A second close request, after the store has already been cleared, does nothing.
            if (VoiceEngineStoreViewModel is null)
            {
                return;
            }

            CoreIoc.Provider.Resolve<IDialogPresenter>().CloseDialog(VoiceEngineStoreViewModel);

            // The change result is read before the store view model is cleared. Clearing it lets
            // the store be opened again. Categories are rebuilt only when the available engines
            // changed, and MOV voices are validated first when an Welderia voice was bought.
            var didChange = VoiceEngineStoreViewModel.DidAvailableVoiceEnginesChange(out var didPurchaseWelderiaVoice);
            VoiceEngineStoreViewModel = null;

            if (didChange)
            {
                RecreateVoiceCategories(didPurchaseWelderiaVoice);
            }
        }

        /// <summary>
        /// The root starts its asynchronous build without awaiting it. Each sub-page type shows
        /// exactly one of the parent's category objects in a one-element array. The
        /// more-downloadable, more-purchasable and native pages are opened from callbacks handed to
        /// categories during the root build, so those parent fields are set by then.
        /// </summary>
        private void CreateVoiceCategories(bool validateWelderiaMov)
        {
            if (_viewType == VoiceViewType.Root)
            {
                InitializeVoiceCategoriesAsync(validateWelderiaMov).FireAndForget(_logger);
            }
            else if (_viewType == VoiceViewType.MoreDownloadableVoices)
            {
                VoiceCategories = new[] { _parentInstance._downloadableVoicesOtherLocalesCategory };
            }
            else if (_viewType == VoiceViewType.MorePurchasableVoices)
            {
                VoiceCategories = new[] { _parentInstance._purchasableVoicesOtherLocalesCategory };
            }
            else if (_viewType == VoiceViewType.NativeVoices)
            {
                VoiceCategories = new[] { _parentInstance._nativeVoicesCategory };
            }
            else if (_viewType == VoiceViewType.PersonalVoices)
            {
                VoiceCategories = new[] { _parentInstance._personalVoicesCategory };
            }
            else if (_viewType == VoiceViewType.OnlineVoices)
            {
                VoiceCategories = new[] { _parentInstance._onlineVoicesCategory };
            }
        }

        /// <summary>
        /// The handlers are removed first because the rebuild adds them again, and without this
        /// every rebuild would double each subscription. The placeholder cache is cleared so it can
        /// name a voice from the new lists.
        /// </summary>
        private void RecreateVoiceCategories(bool validateWelderiaMov)
        {
            _ttsManager.VoiceInstalled -= OnVoiceInstalled;
            _ttsManager.VoiceUninstalled -= OnVoiceUninstalled;
            _connectionService.StatusChanged -= OnWebConnectionStatusChanged;

            // Voice languages may have changed so cached display names are no longer valid
            _searchPlaceholderVoiceName = null;
            _searchPlaceholderLanguageName = null;

            UpdateSearchPlaceholder();

            CreateVoiceCategories(validateWelderiaMov);
        }

        // Name of an installed voice used in the search placeholder.
        private string _searchPlaceholderVoiceName;
        /// <summary>
        /// Cached with the voice name above; the cache is filled only when both values are
        /// non-empty.
        /// </summary>
        private string _searchPlaceholderLanguageName;

        /// <summary>
        /// A new candidate pick runs only while either cached value is empty. Each non-empty result
        /// is kept on its own, so a voice name found now is combined with a language name found on
        /// a later call, such as after the remote fetch. With both present the format string gets
        /// the voice name and then the language name; otherwise the generic search text is used.
        /// </summary>
        private void UpdateSearchPlaceholder()
        {
            // Cache installed voice names so the placeholder is built from a single
            // installed-voice candidate and a single language display name (no full list scan)
            if (string.IsNullOrEmpty(_searchPlaceholderVoiceName) ||
                string.IsNullOrEmpty(_searchPlaceholderLanguageName))
            {
                VoiceSearchPlaceholderHelper.PickCandidates(
                    _cachedInstalledVoices,
                    _cachedDownloadableVoices,
                    _primaryCulture,
                    _displayNameProvider,
                    out var voiceName,
                    out var languageName);

                if (!string.IsNullOrEmpty(voiceName)) _searchPlaceholderVoiceName = voiceName;
                if (!string.IsNullOrEmpty(languageName)) _searchPlaceholderLanguageName = languageName;
            }

            SearchPlaceholder = !string.IsNullOrEmpty(_searchPlaceholderVoiceName) &&
                !string.IsNullOrEmpty(_searchPlaceholderLanguageName)
                    ? string.Format(Strings.SearchVoicesPlaceholderFormat, _searchPlaceholderVoiceName, _searchPlaceholderLanguageName)
                    : Strings.SearchVoices;
            RaisePropertyChanged(() => SearchPlaceholder);
        }

        /// <summary>
        /// Runs off the main thread until the installed voices are loaded. If requested, MOV voices
        /// are validated first, and the picker-opened event is tracked. Then, on the main thread:
        /// the installed cache is set before the placeholder reads it, the installed category is
        /// built before UpdateCanUninstall walks it, and install events are subscribed only after
        /// all categories exist. The remote fetch starts last.
        /// </summary>
        private async Task InitializeVoiceCategoriesAsync(bool validateWelderiaMov)
        {
            if (validateWelderiaMov)
            {
                await CoreIoc.Provider.Resolve<ISnapSas>().ValidateWelderiaMovVoicesAsync();
            }

            IReadOnlyList<TtsVoiceInfo> installedVoices = await CoreIoc.Provider.Resolve<ISnapSas>().GetInstalledVoicesAsync(true, CancellationToken.None);

            // The current state goes in and the updated state comes back through the out
            // parameter, to be used again by TrackVoiceSelected on dispose.
            if (_mixPanelContext.HasValue)
            {
                _mixPanelService.TrackVoicePickerOpened(
                    _logger,
                    _mixPanelContext.Value,
                    installedVoices.Count,
                    Value,
                    _mixPanelState,
                    out _mixPanelState);
            }

            InvokeOnMainThread(() =>
            {
                _cachedInstalledVoices = installedVoices;

                UpdateSearchPlaceholder();

                // One downloader instance is shared by the account, downloadable and purchasable
                // categories.
                var voiceDownloaderService = CoreIoc.Provider.Resolve<IDownloaderFactoryService>().Create<IDownloadableTtsVoiceInfo>();

                _installedVoiceCategory = new InstalledVoiceCategory(
                    installedVoices,
                    _primaryCulture,
                    _voicePreviewRate,
                    _voicePreviewVolume);
                UpdateCanUninstall();

                var tokenProvider = CoreIoc.Provider.Resolve<ICredentialsStore>();
                var welderiaMovClient = CoreIoc.Provider.Resolve<IWelderiaMovClient>();

                // Only the presence of stored credentials for the client's identifier matters; the
                // credentials themselves are discarded.
                if (tokenProvider.TryReadCredentials(welderiaMovClient.Identifier, out Credentials _))
                {
                    _welderiaMovVoiceAccountCategory = new DownloadableWelderiaMovVoiceAccountVoicesCategory(
                        voiceDownloaderService,
                        _primaryCulture,
                        new WelderiaMovHeaderTextProvider());
                }
                else
                {
                    _welderiaMovVoiceAccountCategory = null;
                }

                _downloadableVoicesCurrentLocaleCategory = new DownloadableVoicesCurrentLocaleCategory(
                    voiceDownloaderService,
                    OnMoreDownloadableVoicesSelected,
                    _primaryCulture);
                _downloadableVoicesOtherLocalesCategory = new DownloadableVoicesOtherLocalesCategory(
                    voiceDownloaderService,
                    _primaryCulture);

                // The header text key depends only on whether the device runs Android.
                var purchasableHeaderTextKey = _os == Briteza.Device.OperatingSystem.Android ? "PurchasableHeader" : "AdditionalTitle";
                _purchasableVoicesCurrentLocaleCategory = new PurchasableVoicesCurrentLocaleCategory(
                    voiceDownloaderService,
                    OnMorePurchasableVoicesSelected,
                    titleKey: purchasableHeaderTextKey,
                    _primaryCulture);
                _purchasableVoicesOtherLocalesCategory = new PurchasableVoicesOtherLocalesCategory(
                    voiceDownloaderService,
                    titleKey: purchasableHeaderTextKey,
                    _primaryCulture);

                _nativeVoicesLinkCategory = new NativeVoicesLinkCategory(OnNativeVoicesSelected);
                _nativeVoicesCategory = new NativeVoicesCategory(
                    installedVoices,
                    _primaryCulture,
                    _voicePreviewRate,
                    _voicePreviewVolume);

                _personalVoicesCategory = new PersonalVoicesCategory(
                    installedVoices,
                    _primaryCulture,
                    _voicePreviewRate,
                    _voicePreviewVolume);

                _onlineVoicesCategory = new OnlineVoicesCategory(
                    installedVoices,
                    _primaryCulture,
                    _voicePreviewRate,
                    _voicePreviewVolume);

                // Sets the display order. Personal and online categories appear only when
                // non-empty, and other-locale and native voices are reached through the "more" and
                // link rows. The local function reads the fields when ToArray runs, right here.
                IEnumerable<VoiceCategory> GetCategories()
                {
                    yield return _installedVoiceCategory;
                    if (_welderiaMovVoiceAccountCategory != null)
                    {
                        yield return _welderiaMovVoiceAccountCategory;
                    }
                    if (_personalVoicesCategory.Count > 0)
                    {
                        yield return _personalVoicesCategory;
                    }

                    if (_onlineVoicesCategory.Count > 0)
                    {
                        yield return _onlineVoicesCategory;
                    }
                    yield return _downloadableVoicesCurrentLocaleCategory;
                    yield return _purchasableVoicesCurrentLocaleCategory;
                    yield return _nativeVoicesLinkCategory;
                }
                VoiceCategories = GetCategories().ToArray();

                // The full set adds the other-locale and native categories. It is what search,
                // install and uninstall events, and Localize go through.
                IEnumerable<VoiceCategory> GetAllCategories()
                {
                    yield return _installedVoiceCategory;
                    if (_welderiaMovVoiceAccountCategory != null)
                    {
                        yield return _welderiaMovVoiceAccountCategory;
                    }
                    if (_personalVoicesCategory.Count > 0)
                    {
                        yield return _personalVoicesCategory;
                    }

                    if (_onlineVoicesCategory.Count > 0)
                    {
                        yield return _onlineVoicesCategory;
                    }
                    yield return _downloadableVoicesCurrentLocaleCategory;
                    yield return _downloadableVoicesOtherLocalesCategory;
                    yield return _purchasableVoicesCurrentLocaleCategory;
                    yield return _purchasableVoicesOtherLocalesCategory;
                    yield return _nativeVoicesLinkCategory;
                    yield return _nativeVoicesCategory;
                }
                _allVoiceCategories = GetAllCategories().ToArray();

                // If a search or filter is active, re-run it so the results reflect
                // the newly created categories.
                if (IsSearching)
                {
                    RefreshSearchResults();
                }

                // Removed again in Dispose and in RecreateVoiceCategories.
                _ttsManager.VoiceInstalled += OnVoiceInstalled;
                _ttsManager.VoiceUninstalled += OnVoiceUninstalled;

                InitializeDownloadableAndPurchasableVoices().FireAndForget(_logger);
            });
        }

        /// <summary>
        /// Fetches account voices first and then the main remote list. The main list is split into
        /// licensed (downloadable) and unlicensed (purchasable) voices and pushed to the categories
        /// on the main thread. On failure, every remote category shows the error key and a
        /// connection listener waits to retry. The cancellation source lives only for the length of
        /// one run.
        /// </summary>
        private async Task InitializeDownloadableAndPurchasableVoices()
        {
            _downloadableVoicesCts = new CancellationTokenSource();

            // The account fetch runs only when the root build created the account category, that
            // is, when credentials were stored.
            if (_welderiaMovVoiceAccountCategory is not null)
            {
                try
                {
                    var sas = CoreIoc.Provider.Resolve<ISnapSas>();
                    var welderiaMovClient = CoreIoc.Provider.Resolve<IWelderiaMovClient>();
                    // Only account voices whose engine is licensed are offered. An
                    // WelderiaMovException is shown in the account category alone, and the main
                    // voice fetch still runs. Any other exception leaves this method before that
                    // fetch.
                    var vauchers = (await welderiaMovClient.GetVoicesAsync(_downloadableVoicesCts.Token))
                        .Where(data => sas.IsVoiceEngineLicensed(data.EngineId));

                    _welderiaMovVoiceAccountCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, vauchers.Select(data => new DownloadableVoiceAccountInfo(data)).ToList());
                }
                catch (WelderiaMovException ex)
                {
                    _welderiaMovVoiceAccountCategory?.OnNoServerConnectionAvailable(ex.Message);
                }
            }

            // The outcome is read through Success, Value and Error.
            var result = await QuadaDor.TryOperation(() => CoreIoc.Provider.Resolve<QuadaDorApi>().GetVoicesAsync(_downloadableVoicesCts.Token));

            if (result.Success)
            {
                _serverAvailable = true;
                var downloadableVoices = result.Value;
                var sasHelper = CoreIoc.Provider.Resolve<ISnapSas>();
                // Licensing is checked per engine. For example, voices from a licensed engine A go
                // to the downloadable list, and voices from an unlicensed engine B go to the
                // purchasable list, unless B is the excluded engine below.
                _cachedDownloadableVoices = downloadableVoices
                    .Where(info => sasHelper.IsVoiceEngineLicensed(info.EngineId))
                    .ToList();
                _cachedPurchasableVoices = downloadableVoices
                    .Except(_cachedDownloadableVoices)
                    // Exclude system Android voices which are free to use on Android, but never free on PC.
                    .Where(info => !info.EngineId.Equals("C4BB4E8D-2065-4AA5-9D6C-0215F186663E", StringComparison.Ordinal))
                    .ToList();

                // The categories update bound collections, so the update is marshalled to the main
                // thread; the placeholder can now use the downloadable list.
                InvokeOnMainThread(() =>
                {
                    _downloadableVoicesCurrentLocaleCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedDownloadableVoices);
                    _downloadableVoicesOtherLocalesCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedDownloadableVoices);
                    _purchasableVoicesCurrentLocaleCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedPurchasableVoices);
                    _purchasableVoicesOtherLocalesCategory?.OnDownloadableVoicesAvailable(_cachedInstalledVoices, _cachedPurchasableVoices);

                    UpdateSearchPlaceholder();
                });
            }
            else
            {
                // The false flag lets OnWebConnectionStatusChanged start a retry once the
                // connection comes back.
                _serverAvailable = false;
                InvokeOnMainThread(() =>
                {
                    _welderiaMovVoiceAccountCategory?.OnNoServerConnectionAvailable(result.Error.ErrorMessageKey);
                    _downloadableVoicesCurrentLocaleCategory?.OnNoServerConnectionAvailable(result.Error.ErrorMessageKey);
                    _downloadableVoicesOtherLocalesCategory?.OnNoServerConnectionAvailable(result.Error.ErrorMessageKey);
                    _purchasableVoicesCurrentLocaleCategory?.OnNoServerConnectionAvailable(result.Error.ErrorMessageKey);
                    _purchasableVoicesOtherLocalesCategory?.OnNoServerConnectionAvailable(result.Error.ErrorMessageKey);
                });

                // Each failed run adds exactly one subscription, and the handler removes it before
                // retrying.
                _connectionService.StatusChanged += OnWebConnectionStatusChanged;
            }

            // Cleared after the run, so Dispose cancels only a fetch that is still in progress.
            _downloadableVoicesCts = null;
        }

        /// <summary>
        /// The event is handled on the main thread. Every category, including hidden ones, sees the
        /// new voice, uninstall flags are recomputed, and active search results are rebuilt.
        /// </summary>
        private void OnVoiceInstalled(object sender, TtsVoiceInfo voiceInfo)
        {
            InvokeOnMainThread(() =>
            {
                foreach (var category in _allVoiceCategories)
                {
                    category.OnVoiceInstalled(voiceInfo);
                }

                UpdateCanUninstall();
                if (IsSearching)
                {
                    RefreshSearchResults();
                }
            });
        }

        /// <summary>
        /// Every category, including hidden ones, removes or updates its row for the voice on the
        /// main thread before any active search is rebuilt.
        /// </summary>
        private void OnVoiceUninstalled(object sender, TtsVoiceInfo voiceInfo)
        {
            InvokeOnMainThread(() =>
            {
                foreach (var category in _allVoiceCategories)
                {
                    category.OnVoiceUninstalled(voiceInfo);
                }
                if (IsSearching)
                {
                    RefreshSearchResults();
                }
            });
        }

        /// <summary>
        /// The preview stops before the page changes. The sub-page uses this picker's title key as
        /// both its title and its parent title.
        /// </summary>
        private void OnMoreDownloadableVoicesSelected()
        {
            _previewService.StopSpeaking();
            SubEditorViewModel = new VoicePickerViewModel(this, _titleKey, _titleKey, VoiceViewType.MoreDownloadableVoices);
        }

        private void OnMorePurchasableVoicesSelected()
        {
            _previewService.StopSpeaking();
            SubEditorViewModel = new VoicePickerViewModel(this, _titleKey, _titleKey, VoiceViewType.MorePurchasableVoices);
        }

        private void OnNativeVoicesSelected()
        {
            _previewService.StopSpeaking();
            SubEditorViewModel = new VoicePickerViewModel(this, _titleKey, _titleKey, VoiceViewType.NativeVoices);
        }

        /// <summary>
        /// A retry starts only after a failed fetch once the connection is reported available.
        /// Unsubscribing first keeps it to one retry for each failure.
        /// </summary>
        private void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
        {
            if (!_serverAvailable & webConnectionAvailable)
            {
                _connectionService.StatusChanged -= OnWebConnectionStatusChanged;

                InitializeDownloadableAndPurchasableVoices().FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Decides whether the picker is about to leave the screen, and the only effect is stopping
        /// a playing preview. The picker stays for the User settings category, the voice download
        /// panel and Edit mode. Page-set changes are ignored, and any other change type counts as
        /// closing.
        /// </summary>
        private void OnEditingContextAboutToChange(object sender, EditingContextChangeArgs args)
        {
            var isAboutToClose = true;
            if (args.Type == EditingContextChangeType.UserSettingsCategory)
            {
                isAboutToClose = ((EditingContextUserSettingsCategoryChangedArgs)args).NewCategory != UserSettingsCategory.User;
            }
            else if (args.Type == EditingContextChangeType.SettingsPanel)
            {
                isAboutToClose = ((EditingContextSettingsPanelChangedArgs)args).NewPanelMode is not EditorPanelMode.UserSettingsVoiceDownload;
            }
            else if (args.Type == EditingContextChangeType.Mode)
            {
                isAboutToClose = ((EditingContextModeChangedArgs)args).NewMode is not PageSetMode.Edit;
            }
            else if (args.Type == EditingContextChangeType.PageSet)
            {
                // Not seen when visiting user settings
                isAboutToClose = false;
            }

            if (isAboutToClose)
            {
                _previewService.StopSpeaking();
            }
        }

        /// <summary>
        /// Root is used only by the public constructor; each other value chooses which of the
        /// parent's categories a sub-page shows.
        /// </summary>
        private enum VoiceViewType
        {
            Root = 0,
            MoreDownloadableVoices = 1,
            MorePurchasableVoices = 2,
            NativeVoices = 3,
            PersonalVoices = 4,
            OnlineVoices = 5,
        }
    }
}
