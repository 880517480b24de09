/*
 * Runs a symbol picker in which each change to the search term starts a symbol-library or web
 * image search through a SymbolSearchHelper. The helper reports back through WillPerformSearch and
 * DidPerformSearch, which fill the result lists, the web labels and the waiting flag. Picking a
 * library result sets Image, and picking a web result sets WebImage; the two exclude each other,
 * and Image is passed on to the delegate. Connection changes rerun or cancel a web search, and
 * PrepareResult downloads a chosen web image into Image before the choice is confirmed. Dispose
 * detaches the connection handler, cancels the search and ends the delegate binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Editor.Symbols;
using Snap.Core.ViewModels.SymbolEditor;
using SkiaSharp;
using Briteza.DataStructures;
using TaskExtensions = Snap.Core.Utilities.TaskExtensions;

namespace Snap.Core.ViewModels.Common
{
    public class SymbolPickerViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Pairs four view-model properties with delegate properties for the one-way binding that
        /// the constructor creates. CanEditSymbol is not assigned anywhere else in this class.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SymbolPickerViewModel, ISymbolPickerViewModelDelegate> _symbolPickerDelegateBindingDescription = new SimpleOneWayBindingDescription<SymbolPickerViewModel, ISymbolPickerViewModelDelegate>()
            .Add(vm => vm.SymbolFollowsSearchTerm, d => d.SymbolFollowsSearchTerm)
            .Add(vm => vm.Image, d => d.Image)
            .Add(vm => vm.SearchTerm, d => d.SymbolSearchTerm)
            .Add(vm => vm.CanEditSymbol, d => d.CanEditSymbol);

        /// <summary>
        /// Service fields are resolved from the container by field initializers, so they are ready
        /// before the constructor body runs and can be used there.
        /// </summary>
        private readonly AppLauncherService _appLauncherService = CoreIoc.Provider.Resolve<AppLauncherService>();
        private readonly CommandDictionary _commands;
        private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SymbolPickerViewModel>>();
        private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        private readonly QuadaDorApi _quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();
        private readonly Briteza.SenseModel.SenseModel _senseModel = CoreIoc.Provider.Resolve<Briteza.SenseModel.SenseModel>();
        private readonly IWebConnectionStatusService _webConnectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();

        private readonly ISymbolPickerViewModelDelegate _delegate;
        private readonly ISymbolService _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
        private readonly SymbolSearchHelper _searchHelper;
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        /// <summary>
        /// These two fields hold the last term searched in each mode. The SearchMode setter
        /// compares them with the current term to decide whether switching modes needs a new
        /// search.
        /// </summary>
        private string _activeSymbolLibrarySearchTerm;
        private string _activeWebSearchTerm;
        private CameraPermissionDialogViewModel _cameraPermissionDialogViewModel;
        private bool _canEditSymbol;
        private IBritezaImage _image;
        private bool _internetConnectionStatus;

        /// <summary>
        /// Set only through ResetWebSearchState from the web search info, and read by
        /// OpenPrivacyPolicy.
        /// </summary>
        private string _searchApiPoliciesLink;

        private SymbolSearchMode _searchMode;
        /// <summary>
        /// Captured from IsUpdatingSearchTermFromUser when a search starts. DidPerformSearch reads
        /// it to decide whether the first library result may be selected automatically.
        /// </summary>
        private bool _searchResultOfUserInput;
        private string _searchTerm;
        private QuadaDorWebImage _selectedWebResult;
        private SymbolEditorDialogViewModel _symbolEditorDialogViewModel;
        private bool _symbolFollowsSearchTerm;
        private IReadOnlyList<SymbolLibrarySearchResult> _symbolLibraryResults;
        private SymbolLibrarySearchResult _symbolLibrarySearchResult;
        private SimpleOneWayBindingContext<SymbolPickerViewModel, ISymbolPickerViewModelDelegate> _symbolPickerDelegateBinding;
        private SymbolPickerDialogViewModel _symbolPickerDialogViewModel;
        private QuadaDorWebImage _webImage;
        private string _webSearchErrorMessage;
        private IReadOnlyList<QuadaDorWebImage> _webSearchResults;

        private string _searchPlaceholderText;
        private string _noSymbolText;
        private string _symbolLibrarySearchLabel;
        private string _webSearchLabel;
        private string _resultsFromLabel;
        private string _resultsFromPrivacyStatementLabel;
        private SymbolFilterViewModel _symbolFilterViewModel;
        private ImageChooserViewModel _imageChooserViewModel;
        private bool _waitingForSearchResult;
        private bool _useCompactView;
        private bool _downloadingWebImage;
        private bool _isUpdatingSerchTermFromUser;

        /// <summary>
        /// Both the delegate and the current user must be non-null, because their members are read
        /// here. The helper gets WillPerformSearch and DidPerformSearch as callbacks, so search
        /// results flow back into this instance.
        /// </summary>
        public SymbolPickerViewModel(string ownerName, ISymbolPickerViewModelDelegate symbolPickerDelegate, bool useCompactView = false)
        {
            _commands = new CommandDictionary();
            _delegate = symbolPickerDelegate;
            _searchHelper = new SymbolSearchHelper(
                ownerName,
                _userService.CurrentUser,
                _userService.CurrentUser.PageSet,
                _delegate.LanguageModel,
                _symbolService,
                _senseModel,
                _quadaDorApi,
                WillPerformSearch,
                DidPerformSearch
            );

            OpenImageSearchImage = _resourceService.GetImage("search_teal.emf");
            ChooseImage = _resourceService.GetImage("camera_teal.emf");
            FilterImage = _resourceService.GetImage("filter.emf");
            ClearImage = _resourceService.GetImage("clear_image.emf");
            LinkImage = _resourceService.GetImage("hyperlink.emf");
            // The paint bucket icon is recoloured from black to teal to match the other teal
            // icons.
            ReplaceColorsImage = _resourceService
                .GetImage("paint_bucket_empty.emf")
                .TryColorize(BritezaColors.PureBlack, BritezaColors.Teal);

            // Goes through the setter, so passing false matches the field default and raises no
            // notifications.
            UseCompactView = useCompactView;

            // The handler is subscribed before the current state is read, so a change raised in
            // between is still applied.
            _webConnectionStatusService.StatusChanged += OnInternetConnectionStatusChanged;
            CurrentInternetConnectionStatus = _webConnectionStatusService.IsWebConnectionAvailable();

            _symbolPickerDelegateBinding = new SimpleOneWayBindingContext<SymbolPickerViewModel, ISymbolPickerViewModelDelegate>(
                this,
                _delegate,
                _symbolPickerDelegateBindingDescription,
                true
            );

            // Called last so that every label setter runs on a fully built instance.
            Localize();
        }

        /// <summary>
        /// CommandDictionary supplies each command together with its can-execute predicate. Every
        /// predicate except the one for OpenPrivacyPolicy depends on CanEditSymbol.
        /// </summary>
        public IMvxCommand EditSymbolCommand => _commands.Get(OnEditSymbol, () => CanEditSymbol);
        public IMvxCommand OpenExpandedPickerDialog => _commands.Get(OnOpenExpandedPicker, CanOpenExpandedPicker);
        public IMvxCommand ChooseImageCmd => _commands.Get(OnChooseImage, CanChooseImage);
        public IMvxCommand ChooseFiltersCmd => _commands.Get(OnChooseFilters, CanChooseFilters);
        public IMvxCommand ClearSymbolCmd => _commands.Get(OnClearSymbol, CanClearSymbol);

        /// <summary>
        /// The link must be non-empty and a well-formed absolute URI before it is launched. A
        /// relative value such as "/policies" is only logged. The launch is not awaited, and errors
        /// from it go to the logger.
        /// </summary>
        public IMvxCommand OpenPrivacyPolicy => _commands.Get(() =>
        {
            if (string.IsNullOrEmpty(_searchApiPoliciesLink))
            {
                _logger.LogError("No search API policies link available to open.");
                return;
            }

            if (!Uri.IsWellFormedUriString(_searchApiPoliciesLink, UriKind.Absolute))
            {
                _logger.LogError("Search API policies link is not a valid absolute URI: {SearchApiPoliciesLink}", _searchApiPoliciesLink);
                return;
            }

            _appLauncherService.LaunchApp(new Uri(_searchApiPoliciesLink)).FireAndForget(_logger);
        });

        /// <summary>
        /// The localized label setters compare ordinally and skip notification when the text has
        /// not changed.
        /// </summary>
        public string SearchPlaceholderText
        {
            get => _searchPlaceholderText;
            private set
            {
                if (string.Equals(_searchPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchPlaceholderText = value;
                RaisePropertyChanged(() => SearchPlaceholderText);
            }
        }

        public string NoSymbolText
        {
            get => _noSymbolText;
            private set
            {
                if (string.Equals(_noSymbolText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _noSymbolText = value;
                RaisePropertyChanged(() => NoSymbolText);
            }
        }

        public string SymbolLibrarySearchLabel
        {
            get => _symbolLibrarySearchLabel;
            private set
            {
                if (string.Equals(_symbolLibrarySearchLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _symbolLibrarySearchLabel = value;
                RaisePropertyChanged(() => SymbolLibrarySearchLabel);
            }
        }

        public string WebSearchLabel
        {
            get => _webSearchLabel;
            private set
            {
                if (string.Equals(_webSearchLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _webSearchLabel = value;
                RaisePropertyChanged(() => WebSearchLabel);
            }
        }

        public string ResultsFromLabel
        {
            get => _resultsFromLabel;
            private set
            {
                if (string.Equals(_resultsFromLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _resultsFromLabel = value;
                // ShowWebSearchInfo depends on this label being non-null, so it is raised as well.
                RaisePropertyChanged(() => ShowWebSearchInfo);
                RaisePropertyChanged(() => ResultsFromLabel);
            }
        }

        public string ResultsFromPrivacyStatementLabel
        {
            get => _resultsFromPrivacyStatementLabel;
            private set
            {
                if (string.Equals(_resultsFromPrivacyStatementLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _resultsFromPrivacyStatementLabel = value;
                RaisePropertyChanged(() => ShowWebSearchInfo);
                RaisePropertyChanged(() => ResultsFromPrivacyStatementLabel);
            }
        }

        public string WebSearchErrorMessage
        {
            // While the no-connection message is shown, the getter returns the connection text
            // instead of the stored error. The setter compares only the stored value.
            get => ShowNoConnectionMessage ? Strings.QuadaDorErrorCode_CheckConnection : _webSearchErrorMessage;
            private set
            {
                if (string.Equals(_webSearchErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _webSearchErrorMessage = value;
                RaisePropertyChanged(() => WebSearchErrorMessage);
            }
        }

        /// <summary>
        /// Icons are loaded once in the constructor and never replaced.
        /// </summary>
        public IBritezaImage OpenImageSearchImage { get; }
        public IBritezaImage ChooseImage { get; }
        public IBritezaImage FilterImage { get; }
        public IBritezaImage ClearImage { get; }
        public IBritezaImage ReplaceColorsImage { get; }
        public IBritezaImage LinkImage { get; }

        /// <summary>
        /// Non-null only while the filter dialog is open. The close callback created in
        /// OnChooseFilters sets it back to null.
        /// </summary>
        public SymbolFilterViewModel SymbolFilterViewModel
        {
            get => _symbolFilterViewModel;
            private set
            {
                if (Equals(_symbolFilterViewModel, value))
                {
                    return;
                }
                _symbolFilterViewModel = value;
                RaisePropertyChanged(() => SymbolFilterViewModel);
            }
        }

        /// <summary>
        /// Created by OnChooseImage and cleared at the end of OnImageChooserClosed. Its non-null
        /// state stands for an open chooser.
        /// </summary>
        public ImageChooserViewModel ImageChooserViewModel
        {
            get => _imageChooserViewModel;
            private set
            {
                if (Equals(_imageChooserViewModel, value))
                {
                    return;
                }
                _imageChooserViewModel = value;
                RaisePropertyChanged(() => ChooseImageCmd);
                RaisePropertyChanged(() => ImageChooserViewModel);
            }
        }

        /// <summary>
        /// True from WillPerformSearch until DidPerformSearch runs. The derived properties that
        /// read it are raised too.
        /// </summary>
        public bool WaitingForSearchResult
        {
            get => _waitingForSearchResult;
            private set
            {
                if (_waitingForSearchResult == value)
                {
                    return;
                }

                _waitingForSearchResult = value;
                RaisePropertyChanged(() => ShowNoConnectionMessage);
                RaisePropertyChanged(() => WebSearchErrorMessage);
                RaisePropertyChanged(() => DisableSearchBar);
                RaisePropertyChanged(() => ShowSpinner);
                RaisePropertyChanged(() => ResultsLabel);
                RaisePropertyChanged(() => WaitingForSearchResult);
            }
        }

        /// <summary>
        /// In the shown code this is set only in the constructor. Compact view hides result lists,
        /// filters and the connection message, and enables the expanded picker.
        /// </summary>
        public bool UseCompactView
        {
            get => _useCompactView;
            private set
            {
                if (_useCompactView == value)
                {
                    return;
                }

                _useCompactView = value;
                RaisePropertyChanged(() => OpenExpandedPickerDialog);
                RaisePropertyChanged(() => ShowReplaceColors);
                RaisePropertyChanged(() => ShowSymbolLibraryResults);
                RaisePropertyChanged(() => ShowResultsCountLabel);
                RaisePropertyChanged(() => ShowWebResults);
                RaisePropertyChanged(() => ShowNoConnectionMessage);
                RaisePropertyChanged(() => WebSearchErrorMessage);
                RaisePropertyChanged(() => DisableSearchBar);
                RaisePropertyChanged(() => ShowFilters);
                RaisePropertyChanged(() => FilterCountBadgeVisibility);
                RaisePropertyChanged(() => UseCompactView);
            }
        }

        /// <summary>
        /// True while PrepareResult downloads a web image. During that time the picker cannot be
        /// dismissed and the search bar is disabled.
        /// </summary>
        public bool DownloadingWebImage
        {
            get => _downloadingWebImage;
            private set
            {
                if (_downloadingWebImage == value)
                {
                    return;
                }

                _downloadingWebImage = value;
                RaisePropertyChanged(() => CanBeDismissed);
                RaisePropertyChanged(() => ShowSpinner);
                RaisePropertyChanged(() => DisableSearchBar);
                RaisePropertyChanged(() => DownloadingWebImage);
            }
        }

        public bool IsWebSearchMode => SearchMode == SymbolSearchMode.Web;
        public bool CanBeDismissed => !DownloadingWebImage;
        public bool ShowReplaceColors => UseCompactView;
        public bool ShowResultsCountLabel => ShowSymbolLibraryResults || ShowWebResults;
        public bool ShowSymbolLibraryResults => SearchMode == SymbolSearchMode.SymbolLibrary && !UseCompactView;
        public bool ShowWebResults => SearchMode == SymbolSearchMode.Web && IsConnectedToInternet && !UseCompactView;
        /// <summary>
        /// Suppressed while a search is pending, so the offline message does not replace the
        /// loading state.
        /// </summary>
        public bool ShowNoConnectionMessage => SearchMode == SymbolSearchMode.Web && !IsConnectedToInternet && !UseCompactView && !WaitingForSearchResult;
        public bool ShowFilters => !UseCompactView && SearchMode != SymbolSearchMode.Web;
        /// <summary>
        /// Counts the list for the current mode and treats a null list as 0. For example, Web mode
        /// with no results yet gives 0 even if library results exist.
        /// </summary>
        public int ResultCount => SearchMode == SymbolSearchMode.Web ? WebSearchResults?.Count ?? 0 : SymbolLibraryResults?.Count ?? 0;
        public bool ShowSpinner => WaitingForSearchResult || DownloadingWebImage;
        public bool ShowClearSymbolButton => CanEditSymbol && HasSymbol;
        /// <summary>
        /// The search bar is locked during a download and whenever the offline message is shown.
        /// </summary>
        public bool DisableSearchBar => DownloadingWebImage || ShowNoConnectionMessage;

        /// <summary>
        /// Either an image ready for use or a web result still waiting to be downloaded counts as a
        /// symbol.
        /// </summary>
        public bool HasSymbol => Image != null || WebImage != null;
        public bool FilterCountBadgeVisibility => ShowFilters && CanEditSymbol && FilterTags.Count != 0;
        public int FilterCount => FilterTags.Count;

        /// <summary>
        /// Builds a new list from the current user's settings on every read.
        /// </summary>
        public IReadOnlyList<Tag> FilterTags => _userService?.CurrentUser?.Settings?.FilterTags.ToList();
        public bool IsConnectedToInternet => CurrentInternetConnectionStatus;

        /// <summary>
        /// Exposes the helper's current search task so callers can await completion.
        /// </summary>
        public Task SymbolSearchTask => _searchHelper.SearchTask;
        /// <summary>
        /// Assigning a new list also clears the library selection, so a stale selection never
        /// points outside the list.
        /// </summary>
        public IReadOnlyList<SymbolLibrarySearchResult> SymbolLibraryResults
        {
            get => _symbolLibraryResults;
            private set
            {
                if (Equals(_symbolLibraryResults, value))
                {
                    return;
                }

                _symbolLibraryResults = value;

                RaisePropertyChanged(() => ResultCount);
                RaisePropertyChanged(() => ResultsLabel);
                RaisePropertyChanged(() => SymbolLibraryResults);

                SelectedSymbolLibraryResult = null;
            }
        }

        public SymbolLibrarySearchResult SelectedSymbolLibraryResult
        {
            get => _symbolLibrarySearchResult;
            set
            {
                // Choosing the already selected result again raises the reselect event instead of
                // doing nothing.
                if (_symbolLibrarySearchResult == value)
                {
                    HandleImageReselected(value?.Image);
                    return;
                }

                _symbolLibrarySearchResult = value;
                RaisePropertyChanged(() => SelectedSymbolLibraryResult);

                // A non-null pick sets Image, which clears WebImage, and then clears the web
                // selection. A null pick leaves Image untouched.
                if (_symbolLibrarySearchResult != null)
                {
                    Image = _symbolLibrarySearchResult.Image;
                    SelectedWebResult = null;
                }
            }
        }

        public bool ShowWebSearchInfo => IsWebSearchMode && ResultsFromLabel != null && ResultsFromPrivacyStatementLabel != null;

        public IReadOnlyList<QuadaDorWebImage> WebSearchResults
        {
            get => _webSearchResults;
            private set
            {
                if (Equals(_webSearchResults, value))
                {
                    return;
                }

                _webSearchResults = value;
                RaisePropertyChanged(() => ResultCount);
                RaisePropertyChanged(() => ResultsLabel);
                RaisePropertyChanged(() => WebSearchResults);

                SelectedWebResult = null;
            }
        }

        /// <summary>
        /// Unlike the library selection, picking the same web result again does nothing.
        /// </summary>
        public QuadaDorWebImage SelectedWebResult
        {
            get => _selectedWebResult;
            set
            {
                if (_selectedWebResult == value)
                {
                    return;
                }

                _selectedWebResult = value;
                RaisePropertyChanged(() => SelectedWebResult);

                // Setting WebImage clears Image, and clearing the library selection here cannot
                // loop back, because that setter ignores null for side effects.
                if (_selectedWebResult != null)
                {
                    WebImage = _selectedWebResult;
                    SelectedSymbolLibraryResult = null;
                }
            }
        }

        /// <summary>
        /// Holds the chosen web result before it is downloaded. PrepareResult turns it into Image,
        /// and a non-null value clears Image.
        /// </summary>
        public QuadaDorWebImage WebImage
        {
            get => _webImage;
            private set
            {
                if (_webImage == value)
                {
                    return;
                }

                _webImage = value;
                RaisePropertyChanged(() => HasSymbol);
                RaisePropertyChanged(() => ShowClearSymbolButton);
                RaisePropertyChanged(() => WebImage);

                if (_webImage != null)
                {
                    Image = null;
                }
            }
        }

        /// <summary>
        /// Every change is pushed to the delegate and refreshes the edit command's can-execute
        /// state. A non-null image clears WebImage, and WebImage's null path leaves Image alone, so
        /// the pair settles after one round.
        /// </summary>
        public IBritezaImage Image
        {
            get => _image;
            private set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;

                RaisePropertyChanged(() => OpenExpandedPickerDialog);
                RaisePropertyChanged(() => ChooseImageCmd);
                RaisePropertyChanged(() => HasSymbol);
                RaisePropertyChanged(() => ShowClearSymbolButton);
                RaisePropertyChanged(() => Image);

                _delegate.Image = _image;
                EditSymbolCommand.RaiseCanExecuteChanged();

                if (_image != null)
                {
                    WebImage = null;
                }
            }
        }

        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                if (string.Equals(_searchTerm, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchTerm = value;

                RaisePropertyChanged(() => OpenExpandedPickerDialog);
                RaisePropertyChanged(() => ChooseFiltersCmd);
                RaisePropertyChanged(() => SearchTerm);

                // The term is written back only when the delegate holds a different one. In that
                // case the change is marked as user input, which later allows automatic selection
                // of the first result.
                if (!string.Equals(_delegate?.SymbolSearchTerm, _searchTerm, StringComparison.Ordinal))
                {
                    IsUpdatingSearchTermFromUser = true;
                    _delegate.SymbolSearchTerm = _searchTerm;
                }

                // Every real change of the term starts a search in the current mode.
                DoSearch();
            }
        }

        public SymbolSearchMode SearchMode
        {
            get => _searchMode;
            set
            {
                if (_searchMode == value)
                {
                    return;
                }

                _searchMode = value;
                RaisePropertyChanged(() => ChooseFiltersCmd);
                RaisePropertyChanged(() => IsWebSearchMode);
                RaisePropertyChanged(() => ShowWebSearchInfo);
                RaisePropertyChanged(() => ShowSymbolLibraryResults);
                RaisePropertyChanged(() => ShowResultsCountLabel);
                RaisePropertyChanged(() => ShowWebResults);
                RaisePropertyChanged(() => ShowNoConnectionMessage);
                RaisePropertyChanged(() => WebSearchErrorMessage);
                RaisePropertyChanged(() => DisableSearchBar);
                RaisePropertyChanged(() => ShowFilters);
                RaisePropertyChanged(() => FilterCountBadgeVisibility);
                RaisePropertyChanged(() => ResultCount);
                RaisePropertyChanged(() => ResultsLabel);
                RaisePropertyChanged(() => SearchMode);

                // Works out which term was last searched for the new mode; Web mode without a
                // connection uses the library term. For example, after searching "dog" in the
                // library, switching to Web with no web search yet differs and searches "dog", but
                // switching back to the library matches and keeps the earlier results.
                var activeSearchTerm = _searchMode == SymbolSearchMode.Web && IsConnectedToInternet
                    ? _activeWebSearchTerm
                    : _activeSymbolLibrarySearchTerm;

                if (!string.Equals(_searchTerm, activeSearchTerm, StringComparison.Ordinal))
                {
                    DoSearch();
                }
            }
        }

        /// <summary>
        /// Besides the property notifications, all five commands re-query their can-execute state,
        /// since each predicate reads this flag.
        /// </summary>
        public bool CanEditSymbol
        {
            get => _canEditSymbol;
            private set
            {
                if (_canEditSymbol == value)
                {
                    return;
                }

                _canEditSymbol = value;

                RaisePropertyChanged(() => EditSymbolCommand);
                RaisePropertyChanged(() => OpenExpandedPickerDialog);
                RaisePropertyChanged(() => ChooseImageCmd);
                RaisePropertyChanged(() => ChooseFiltersCmd);
                RaisePropertyChanged(() => ClearSymbolCmd);
                RaisePropertyChanged(() => ShowClearSymbolButton);
                RaisePropertyChanged(() => FilterCountBadgeVisibility);
                RaisePropertyChanged(() => CanEditSymbol);

                OpenExpandedPickerDialog.RaiseCanExecuteChanged();
                ChooseImageCmd.RaiseCanExecuteChanged();
                ChooseFiltersCmd.RaiseCanExecuteChanged();
                ClearSymbolCmd.RaiseCanExecuteChanged();
                EditSymbolCommand.RaiseCanExecuteChanged();
            }
        }

        public bool SymbolFollowsSearchTerm
        {
            get => _symbolFollowsSearchTerm;
            set
            {
                if (_symbolFollowsSearchTerm == value)
                {
                    return;
                }

                _symbolFollowsSearchTerm = value;

                RaisePropertyChanged(() => SymbolFollowsSearchTerm);

                // The delegate is updated only when its value differs. Turning following off also
                // clears the delegate's auto-set flag.
                if (_delegate.SymbolFollowsSearchTerm != _symbolFollowsSearchTerm)
                {
                    _delegate.SymbolFollowsSearchTerm = _symbolFollowsSearchTerm;
                }

                if (!_symbolFollowsSearchTerm)
                {
                    _delegate.SymbolAutoSetBySearch = false;
                }
            }
        }

        /// <summary>
        /// Set by the SearchTerm setter when it pushes a term to the delegate, and reset by
        /// WillPerformSearch as each search starts.
        /// </summary>
        public bool IsUpdatingSearchTermFromUser
        {
            get => _isUpdatingSerchTermFromUser;
            set
            {
                if (_isUpdatingSerchTermFromUser == value)
                {
                    return;
                }

                _isUpdatingSerchTermFromUser = value;
                RaisePropertyChanged(() => IsUpdatingSearchTermFromUser);
            }
        }

        public string ResultsLabel
        {
            get
            {
                // Checks run in order. A pending search shows the loading text, and a null list
                // for the current mode shows an empty label. Otherwise the count is shown, for
                // example 3 gives "3 " followed by the results title, and 0 gives the no-results
                // title.
                if (WaitingForSearchResult)
                {
                    return Strings.LoadingResults;
                }

                if (SearchMode == SymbolSearchMode.SymbolLibrary && SymbolLibraryResults == null)
                {
                    return "";
                }

                if (SearchMode == SymbolSearchMode.Web && WebSearchResults == null)
                {
                    return "";
                }

                return ResultCount == 0
                    ? Strings.NoResultsTitle
                    : $"{ResultCount} {Strings.ResultsTitle}";
            }
        }

        public bool CurrentInternetConnectionStatus
        {
            get => _internetConnectionStatus;
            set
            {
                if (_internetConnectionStatus == value)
                {
                    return;
                }

                _internetConnectionStatus = value;

                RaisePropertyChanged(() => IsConnectedToInternet);
                RaisePropertyChanged(() => ShowWebResults);
                RaisePropertyChanged(() => ShowResultsCountLabel);
                RaisePropertyChanged(() => ShowNoConnectionMessage);
                RaisePropertyChanged(() => WebSearchErrorMessage);
                RaisePropertyChanged(() => DisableSearchBar);
                RaisePropertyChanged(() => CurrentInternetConnectionStatus);

                // Connection changes only trigger search work in Web mode.
                if (_searchMode != SymbolSearchMode.Web)
                {
                    return;
                }

                // Reconnecting forces a repeat of the current term. Disconnecting cancels the
                // running search and clears web results, labels, policies link and error.
                if (IsConnectedToInternet)
                {
                    DoSearch(true);
                }
                else
                {
                    _searchHelper.CancelSearch();
                    ResetWebSearchState();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Refreshes this instance's labels and forwards the call to every child dialog currently
        /// open. The web result labels are set only from search info.
        /// </summary>
        public void Localize()
        {
            SearchPlaceholderText = Strings.SearchSymbolsPlaceholderText;
            NoSymbolText = Strings.NoSymbol;
            SymbolLibrarySearchLabel = Strings.SymbolLibrarySearchLabel;
            WebSearchLabel = Strings.WebSearchLabel;

            ImageChooserViewModel?.Localize();
            SymbolFilterViewModel?.Localize();
            _symbolPickerDialogViewModel?.Localize();
            _symbolEditorDialogViewModel?.Localize();
            _cameraPermissionDialogViewModel?.Localize();
        }

        /// <summary>
        /// Raised when the user confirms the image that is already current, because the property
        /// setters ignore unchanged values.
        /// </summary>
        public event OnImageReselectedHandler ImageReselectedEvent;
        public delegate void OnImageReselectedHandler(IBritezaImage image);

        /// <summary>
        /// Returns false only while a download is already running. An existing Image returns true
        /// at once. A pending WebImage is downloaded at a size derived from the delegate's target,
        /// and the thumbnail URL is tried when the full-size download yields null. A successful
        /// result replaces WebImage through the Image setter, so a second call returns true
        /// immediately.
        /// </summary>
        public async Task<bool> PrepareResult()
        {
            if (DownloadingWebImage)
            {
                return false;
            }

            if (Image != null)
            {
                return true;
            }

            if (WebImage != null)
            {
                DownloadingWebImage = true;

                var temporaryImage = await DownloadSelectedWebImage(WebImage.ImageUrl, CustomImageSizeHelper.CalcMaxSize(_delegate.GetTargetSize()));

                if (temporaryImage == null)
                {
                    var temporaryThumbnailImage = await DownloadSelectedWebImage(WebImage.ThumbnailUrl, CustomImageSizeHelper.CalcMaxSize(_delegate.GetTargetSize()));
                    Image = temporaryThumbnailImage;
                    _logger.LogInformation("Failed to download full size image. Using thumbnail instead.");
                }
                else
                {
                    Image = temporaryImage;
                }

                DownloadingWebImage = false;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when the delegate or its command is null, and passes null as the command
        /// parameter.
        /// </summary>
        public void SelectAndConfirm()
        {
            _delegate?.SelectSymbolAndConfirm?.Execute(null);
        }

        public void HandleImageReselected(IBritezaImage image)
        {
            ImageReselectedEvent?.Invoke(image);
        }

        /// <summary>
        /// Records the term only for the mode it was searched in. The forced form calls
        /// ClearLastSearchTerm first; it is used after filter changes and reconnects, where the
        /// term itself has not changed.
        /// </summary>
        private void DoSearch(bool forceDuplicateSearch = false)
        {
            if (_searchMode == SymbolSearchMode.SymbolLibrary)
            {
                _activeSymbolLibrarySearchTerm = _searchTerm;
            }
            else if (_searchMode == SymbolSearchMode.Web)
            {
                _activeWebSearchTerm = _searchTerm;
            }

            if (forceDuplicateSearch)
            {
                _searchHelper.ClearLastSearchTerm();
            }

            _searchHelper.PerformSearch(_searchTerm, _searchMode);
        }

        /// <summary>
        /// Takes the user-input flag for this search and resets it, so later searches not started
        /// by typing do not auto-select. Only the error message is cleared, because the current web
        /// results, labels and link are passed back unchanged.
        /// </summary>
        private void WillPerformSearch(string searchTerm)
        {
            _searchResultOfUserInput = IsUpdatingSearchTermFromUser;
            IsUpdatingSearchTermFromUser = false;

            ResetWebSearchState(WebSearchResults, ResultsFromLabel, ResultsFromPrivacyStatementLabel, _searchApiPoliciesLink);

            WaitingForSearchResult = true;
        }

        /// <summary>
        /// Branches are checked in order: null result, library results, web results, then
        /// exception. Whatever the branch, WaitingForSearchResult ends false.
        /// </summary>
        private void DidPerformSearch(SymbolSearchResult result)
        {
            if (result == null)
            {
                SymbolLibraryResults = null;
                ResetWebSearchState();
            }
            else if (result.LibrarySymbolSearchResults != null)
            {
                SymbolLibraryResults = result.LibrarySymbolSearchResults;

                // Auto-selection needs following to be on and the search to come from user input.
                // The delegate is marked auto-set before the selection changes Image.
                if (SymbolFollowsSearchTerm && _searchResultOfUserInput)
                {
                    var firstSearchResult = SymbolLibraryResults?.FirstOrDefault();
                    if (firstSearchResult != null)
                    {
                        _delegate.SymbolAutoSetBySearch = true;
                        SelectedSymbolLibraryResult = firstSearchResult;
                    }
                }
            }
            else if (result.WebImageSearchResult != null)
            {
                var imageSearchResult = result.WebImageSearchResult;
                // Web results are applied only when the search info yields both labels. Otherwise
                // the previous web state stays as it is.
                if (TryGetWebSearchLabels(imageSearchResult.Info, out var apiLabel, out var privacyLabel))
                {
                    ResetWebSearchState(imageSearchResult.Results, apiLabel, privacyLabel, imageSearchResult.Info.PoliciesLink);
                }
            }
            else if (result.Exception != null)
            {
                var exception = result.Exception;
                // Cancellation is expected when a newer search or a disconnect supersedes this
                // one, so it is ignored.
                if (exception is OperationCanceledException)
                {
                    // Search was cancelled, we can ignore
                }
                else if (exception is NoAvailableImageSearchApiException)
                {
                    ResetWebSearchState(errorMessage: Strings.NoAvailableImageSearchServices);
                }
                else
                {
                    _logger.LogInformation(result.Exception, "Error performing search:");
                }
            }

            WaitingForSearchResult = false;
        }

        /// <summary>
        /// Needs a non-null info with a non-empty name and policies link. The name is formatted
        /// into both the source label and the privacy statement label.
        /// </summary>
        internal static bool TryGetWebSearchLabels(ImageSearchApiInfo info, out string label, out string privacyLabel)
        {
            if (info == null || string.IsNullOrEmpty(info.Name) || string.IsNullOrEmpty(info.PoliciesLink))
            {
                label = null;
                privacyLabel = null;
                return false;
            }

            label = string.Format(Strings.SymbolSearchResultsFromApiLabel, info.Name);
            privacyLabel = string.Format(Strings.SymbolSearchResultsApiPrivacyStatementLabel, info.Name);
            return true;
        }

        private void OnEditSymbol()
        {
            // Allows only one editor dialog at a time. The close callback clears the field, so the
            // editor can be opened again afterwards.
            if (_symbolEditorDialogViewModel != null)
            {
                return;
            }

            _symbolEditorDialogViewModel = new SymbolEditorDialogViewModel(_delegate, result =>
            {
                _dialogPresenter.CloseDialog(_symbolEditorDialogViewModel);
                _symbolEditorDialogViewModel = null;

                // A null result leaves the current image unchanged.
                if (result != null)
                {
                    Image = result;
                }
            });

            _dialogPresenter.ShowDialog(new FullScreenDialogInfo(_symbolEditorDialogViewModel));
        }

        private void OnOpenExpandedPicker()
        {
            // The dialog opens with the current image and term. Its close callback decides whether
            // the image it returns is adopted.
            _symbolPickerDialogViewModel = new SymbolPickerDialogViewModel(OnSymbolSearchDialogClosed, _delegate.LanguageModel, _delegate, Image, SearchTerm);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_symbolPickerDialogViewModel));
        }

        /// <summary>
        /// The expanded picker is only offered in compact view, where the inline results are
        /// hidden.
        /// </summary>
        private bool CanOpenExpandedPicker() => UseCompactView && CanEditSymbol;

        private void OnChooseImage()
        {
            // The chooser's maximum image size is derived from the delegate's target size, as in
            // PrepareResult.
            ImageChooserViewModel = new ImageChooserViewModel(OnImageChooserClosed, CustomImageSizeHelper.CalcMaxSize(_delegate.GetTargetSize()));
        }

        private bool CanChooseImage() => CanEditSymbol;

        private void OnChooseFilters()
        {
            // The first callback runs when filters change: it refreshes the badge and count and
            // forces a new search with the same term. The second runs on close and drops the
            // dialog.
            SymbolFilterViewModel = new SymbolFilterViewModel(() =>
            {
                RaisePropertyChanged(() => FilterCountBadgeVisibility);
                RaisePropertyChanged(() => FilterCount);
                DoSearch(true);
            },
            result =>
            {
                SymbolFilterViewModel = null;
            });
        }

        private bool CanChooseFilters() => CanEditSymbol;

        /// <summary>
        /// Clears image, pending web image and both selections, then turns following back on so the
        /// next search can set the symbol again.
        /// </summary>
        private void OnClearSymbol()
        {
            Image = null;
            WebImage = null;
            SelectedWebResult = null;
            SelectedSymbolLibraryResult = null;
            SymbolFollowsSearchTerm = true;
        }

        private bool CanClearSymbol() => CanEditSymbol;

        private void OnSymbolSearchDialogClosed(ModalResult modalResult)
        {
            if (modalResult == ModalResult.Ok)
            {
                // Confirming the same image raises the reselect event, since the Image setter
                // ignores unchanged values.
                if (Image != null)
                {
                    if (Image.Equals(_symbolPickerDialogViewModel?.Image))
                    {
                        HandleImageReselected(Image);
                    }
                }

                // A manual choice stops the symbol from following the search term. The dialog's
                // image is adopted even when it is null.
                SymbolFollowsSearchTerm = false;
                Image = _symbolPickerDialogViewModel?.Image;
            }

            // The filter badge and count are refreshed on every close, whether OK or not.
            RaisePropertyChanged(() => FilterCountBadgeVisibility);
            RaisePropertyChanged(() => FilterCount);
            _dialogPresenter.CloseDialog(_symbolPickerDialogViewModel);
            _symbolPickerDialogViewModel = null;
        }

        private void OnImageChooserClosed(ModalResult modalResult)
        {
            // Ignores the close when no chooser is open.
            if (ImageChooserViewModel == null)
            {
                return;
            }

            if (modalResult == ModalResult.Ok)
            {
                if (Image != null && Image.Equals(ImageChooserViewModel.SelectedImage))
                {
                    HandleImageReselected(Image);
                }

                SymbolFollowsSearchTerm = false;
                Image = ImageChooserViewModel.SelectedImage;
            }
            else if (ImageChooserViewModel.ShowCameraPermissionDialog)
            {
                _cameraPermissionDialogViewModel = new CameraPermissionDialogViewModel(result =>
                {
                    _dialogPresenter.CloseDialog(_cameraPermissionDialogViewModel);
                    _cameraPermissionDialogViewModel = null;
                });

                ImageChooserViewModel.ActionAfterClose = () =>
                {
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_cameraPermissionDialogViewModel));
                };
            }

            // Clearing the chooser last keeps it readable for every branch above.
            ImageChooserViewModel = null;
        }

        private void OnInternetConnectionStatusChanged(IWebConnectionStatusService service, bool webConnectionAvailable)
        {
            CurrentInternetConnectionStatus = webConnectionAvailable;
        }

        /// <summary>
        /// Unsubscribing stops connection changes from reaching this instance. The pending search
        /// is cancelled, and the binding and camera dialog are disposed and nulled so repeated
        /// calls skip them.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _webConnectionStatusService.StatusChanged -= OnInternetConnectionStatusChanged;
            _searchHelper.CancelSearch();
            _symbolPickerDelegateBinding?.Dispose();
            _symbolPickerDelegateBinding = null;
            _cameraPermissionDialogViewModel?.Dispose();
            _cameraPermissionDialogViewModel = null;
        }


        /// <summary>
        /// Fetches, normalizes the format and aspect-fits the image in that order. Any null step, a
        /// blank URL or an exception gives null, and exceptions are logged. Sizes are truncated to
        /// int, so a width of 512.7 becomes 512.
        /// </summary>
        private async Task<IBritezaImage> DownloadSelectedWebImage(string url, BritezaSize targetSize, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            try
            {
                var rawImage = await HttpUtilities.GetImageFromUrlAsync(url, ct);
                if (rawImage == null)
                {
                    return null;
                }

                var formattedImage = rawImage.EnsureValidFormat();
                if (formattedImage == null)
                {
                    return null;
                }

                var fittedImage = formattedImage.AspectFit((int)targetSize.Width, (int)targetSize.Height);
                if (fittedImage == null)
                {
                    return null;
                }

                return fittedImage.ToBritezaImage();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error downloading web image:");
                return null;
            }
        }

        /// <summary>
        /// All parameters default to null, so calling it with no arguments clears web results, both
        /// labels, the policies link and the error. Replacing the results also clears the web
        /// selection.
        /// </summary>
        private void ResetWebSearchState(IReadOnlyList<QuadaDorWebImage> imageResults = null, string resultsFromLabel = null, string privacyStatementLabel = null, string policiesLink = null, string errorMessage = null)
        {
            WebSearchResults = imageResults;
            ResultsFromLabel = resultsFromLabel;
            ResultsFromPrivacyStatementLabel = privacyStatementLabel;
            _searchApiPoliciesLink = policiesLink;
            WebSearchErrorMessage = errorMessage;
        }
    }
}
