/*
 * Drives the button search modal. Each edit of SearchTerm starts a debounced search that cancels
 * the previous one, runs the page set search engine on a single-threaded queue and publishes
 * ButtonItem rows, with a placeholder row when nothing matches. A UI timer closes the dialog as
 * cancelled after 30 one-second ticks, unless the user types or opens settings. Application events
 * pause and resume that countdown while the user has not interacted. Choosing a row stores its
 * result and closes with Ok, and Dispose tears down the queue, the pending search, the event
 * registration and the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Search;

public class SearchViewModel : ModalViewModel, IDisposable, ILocalizable, IApplicationEventHandler
{
    /// <summary>
    /// Countdown length in timer ticks; the timer fires every 1000 ms, so this is about 30 seconds.
    /// </summary>
    private static readonly int AutoCloseSeconds = 30;

    private readonly ILogger _logger;
    private readonly IApplicationEventService _appEventService;
    private readonly IPageSetSearchEngine? _searchEngine;
    private readonly CommandDictionary _commands = new();
    private readonly IResourceService _resources = CoreIoc.Provider.Resolve<IResourceService>();

    private int _autoCloseSecondsRemain;
    private UITimer? _autoCloseTimer;
    private CancellationTokenSource? _cancellationTokenSource;
    private bool _isUserInteracting;
    /// <summary>
    /// Read once from the current user's settings at construction; later changes to that setting do
    /// not affect this dialog.
    /// </summary>
    private bool _safeSearch;
    private string _searchTerm;
    /// <summary>
    /// Runs search work one job at a time. Dispose sets it to null, and pending searches check for
    /// that before starting.
    /// </summary>
    private SingleThreadedTaskQueue? _searchThread;

    private string? _searchPlaceholderText;
    private string? _cancelText;
    private string? _noResultsText;
    private List<ButtonItem>? _results;
    private bool _showSearchResults;
    private bool _showSpinner;
    private ButtonSearchResult? _selectedResult;
    private Task? _searchTask;
    private SearchFilterViewModel? _searchFilterViewModel;

    public SearchViewModel(Action<ModalResult> resultAction, IPageSetSearchEngine searchEngine) 
        : base(resultAction)
    {
        _logger = CoreIoc.Provider.Resolve<ILogger<SearchViewModel>>();

        // viewmodel gets destroyed before root view so listen to application events 
        _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
        _appEventService.RegisterApplicationEventHandler(this);
        _searchThread = new SingleThreadedTaskQueue("PageSetSearch");

        SettingsImage = _resources.GetImage("settings_filled.emf");

        _searchEngine = searchEngine;

        _safeSearch = CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.SafeSearch;
        _autoCloseSecondsRemain = AutoCloseSeconds;

        var mainThreadService = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
        _autoCloseTimer = new UITimer(mainThreadService);
        // Ticks start immediately, so the countdown runs from the moment the dialog is created.
        _autoCloseTimer.Start(1000, () => OnTimerTick());

        Localize();
    }

    public string? SearchPlaceholderText
    {
        get => _searchPlaceholderText;
        private set
        {
            if (string.Equals(_searchPlaceholderText, value, StringComparison.Ordinal)) return;
            _searchPlaceholderText = value;
            RaisePropertyChanged(() => SearchPlaceholderText);
        }
    }

    public string? CancelText
    {
        get => _cancelText;
        private set
        {
            if (string.Equals(_cancelText, value, StringComparison.Ordinal)) return;
            _cancelText = value;
            RaisePropertyChanged(() => CancelText);
        }
    }

    public string? NoResultsText
    {
        get => _noResultsText;
        private set
        {
            if (string.Equals(_noResultsText, value, StringComparison.Ordinal)) return;
            _noResultsText = value;
            RaisePropertyChanged(() => NoResultsText);
        }
    }

    public List<ButtonItem>? Results
    {
        get => _results;
        private set
        {
            if (Equals(_results, value)) return;
            _results = value;
            RaisePropertyChanged(() => Results);
        }
    }

    public bool ShowSearchResults
    {
        get => _showSearchResults;
        private set
        {
            if (_showSearchResults == value) return;
            _showSearchResults = value;
            RaisePropertyChanged(() => ShowSearchResults);
        }
    }

    public bool ShowSpinner
    {
        get => _showSpinner;
        private set
        {
            if (_showSpinner == value) return;
            _showSpinner = value;
            RaisePropertyChanged(() => ShowSpinner);
        }
    }

    public ButtonSearchResult? SelectedResult
    {
        get => _selectedResult;
        private set
        {
            if (Equals(_selectedResult, value)) return;
            _selectedResult = value;
            RaisePropertyChanged(() => SelectedResult);
        }
    }

    public IBritezaImage SettingsImage { get; }

    /// <summary>
    /// The settings button is hidden for page sets that have the vocab planner capability.
    /// </summary>
    public bool ShowSettings => !_searchEngine!.PageSet.HasVocabPlannerCapability;

    public string SearchTerm
    {
        get => _searchTerm;
        set
        {
            // The comparison happens before null is mapped to empty, so assigning null when the
            // term is already empty still counts as a change and starts a search.
            if (_searchTerm == value)
                return;

            // Any edit stops the auto-close countdown.
            IsUserInteracting = true;

            _searchTerm = value ?? "";
            RaisePropertyChanged(() => SearchTerm);
            DoSearch().FireAndForget(_logger);
        }
    }

    public Task? SearchTask
    {
        get => _searchTask;
        private set
        {
            if(Equals(_searchTask, value)) return;
            _searchTask = value;
            // Also raises a change for SearchSettingsCmd whenever the search task is replaced.
            RaisePropertyChanged(() => SearchSettingsCmd);
            RaisePropertyChanged(() => SearchTask);
        }
    }

    /// <summary>
    /// Only ever set to true in this class. Once it is true, the timer is stopped and
    /// OnAppDidBecomeActive no longer restarts it.
    /// </summary>
    private bool IsUserInteracting
    {
        get => _isUserInteracting;
        set
        {
            if (_isUserInteracting == value)
                return;

            _isUserInteracting = value;
            RaisePropertyChanged(() => IsUserInteracting);
            if (_isUserInteracting)
                _autoCloseTimer?.Stop();
        }
    }

    public bool SearchSettingsAllowDuplicateMatches => _searchEngine!.PageSet.ButtonSearchAllowDuplicateMatches;
    public bool SearchSettingsShowHiddenPaths => _searchEngine!.PageSet.ButtonSearchShowHiddenPaths;
    public bool SearchSettingsPathIsAccessible => _searchEngine!.PageSet.ButtonSearchPathIsAccessible;

    /// <summary>
    /// Opens the filter dialog. Every filter change re-runs the current search, and closing the
    /// dialog with any result clears it.
    /// </summary>
    public IMvxCommand SearchSettingsCmd => _commands.Get(() =>
    {
        IsUserInteracting = true;
        SearchFilterViewModel = new SearchFilterViewModel(_searchEngine!.PageSet, () => DoSearch().FireAndForget(_logger), _ => SearchFilterViewModel = null);
    }, nameof(SearchSettingsCmd));

    public SearchFilterViewModel? SearchFilterViewModel
    {
        get => _searchFilterViewModel;
        private set
        {
            if (Equals(_searchFilterViewModel, value))
                return;
            
            _searchFilterViewModel = value;
            RaisePropertyChanged(() => SearchFilterViewModel);
        }
    }

    public IMvxCommand CancelCommand => _commands.Get(() => Close(ModalResult.Cancel), nameof(CancelCommand));

    /// <summary>
    /// Stores the row's Result before closing with Ok; a placeholder row stores null.
    /// </summary>
    public IMvxCommand StartNavigationCommand => _commands.Get<ButtonItem>(buttonItem =>
    {
        SelectedResult = buttonItem.Result;
        Close(ModalResult.Ok);
    }, nameof(StartNavigationCommand));

    /// <summary>
    /// Restarts the one-second ticking on return to the foreground unless the user has interacted;
    /// the remaining count is kept, not reset.
    /// </summary>
    public Task OnAppDidBecomeActive()
    {
        if (!IsUserInteracting)
            _autoCloseTimer?.Start(1000, () => OnTimerTick());
        return Task.CompletedTask;
    }

    public Task OnAppWillResignActive()
    {
        if (!IsUserInteracting)
            _autoCloseTimer?.Stop();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public void Localize()
    {
        SearchPlaceholderText = Strings.ButtonSearchPlaceholderText;
        CancelText = Strings.GenericCancel;
        NoResultsText = Strings.NoResultsTitle;
    }

    /// <summary>
    /// The queue is nulled first, so a search still in its debounce delay returns instead of
    /// starting. Then the pending search is cancelled, and the app event registration and the timer
    /// are released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        _searchThread?.Dispose();
        _searchThread = null;
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
        _appEventService.UnRegisterApplicationEventHandler(this);
        if(_autoCloseTimer != null)
        {
            _autoCloseTimer.Stop();
            _autoCloseTimer.Dispose();
            _autoCloseTimer = null;
        }
    }

    private Task DoSearch()
    {
        // Each call replaces SearchTask with the newest search, so SearchTask reflects only the
        // latest request.
        SearchTask = OnDoSearch();
        return SearchTask;
    }

    private async Task OnDoSearch()
    { 
        // Old results are cleared at once, so stale rows never show beside a new term.
        Results = null;

        // cancel the current search
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;

        // Blank or whitespace-only terms hide the results area without searching.
        if (string.IsNullOrWhiteSpace(SearchTerm))
        {
            ShowSearchResults = false;
            return;
        }

        ShowSearchResults = true;
        ShowSpinner = true;

        string requestedSearchTerm = SearchTerm;
        // Debounce: if the user types again within 750 ms, the term check below sees the change
        // and this search stops, leaving the later call's search to run.
        await Task.Delay(750);
        
        // if user continued typing make sure we're still valid
        if (_searchThread == null || requestedSearchTerm != SearchTerm)
            return;

        bool searchSettingsAllowDuplicateMatches = SearchSettingsAllowDuplicateMatches;
        // An accessible search path overrides hidden paths. For example, PathIsAccessible true
        // with ShowHiddenPaths true searches with hidden paths off.
        bool searchSettingsShowHiddenPaths = !SearchSettingsPathIsAccessible && SearchSettingsShowHiddenPaths;

        _cancellationTokenSource = new CancellationTokenSource();
        // Kept in a local so this search checks and disposes its own source even after a newer
        // search replaces the field.
        CancellationTokenSource cancellationTokenSource = _cancellationTokenSource;

        List<ButtonItem> results = new ();

        await _searchThread.Run(() =>
        {
            // Checked again on the queue, because the term may have changed while this job waited
            // behind an earlier one.
            if(requestedSearchTerm != SearchTerm || _searchEngine == null)
                return;

            // The search starts from the current page, plus the current toolbar when a toolbar is
            // shown.
            List<int> rootPageIds = new () { _searchEngine.PageSet.Navigator.CurrentPage.Id };
            if (_searchEngine.PageSet.ActiveToolBarLocation != ToolbarLocation.Off)
                rootPageIds.Add(_searchEngine.PageSet.CurrentToolBar.Id);

            var rawResults = _searchEngine.ShortestButtonPathsByLabel(rootPageIds, SearchTerm, searchSettingsAllowDuplicateMatches, searchSettingsShowHiddenPaths, _safeSearch, cancellationTokenSource.Token);

            foreach(ButtonSearchResult result in rawResults)
                results.Add(new ButtonItem(_searchEngine.PageSet, result));
        }, cancellationTokenSource.Token);

        // A newer search or Dispose cancelled this source, so the collected results are discarded.
        if(cancellationTokenSource.IsCancellationRequested)
        {
            cancellationTokenSource.Dispose();
            return;
        }

        // An empty result set becomes a single placeholder row carrying the no-results text, so
        // the list is never empty after a completed search.
        if(results.Count <= 0)
            results.Add(new ButtonItem(NoResultsText!));

        // make sure view only has one place to look to update.
        Results = results;
        ShowSpinner = false;
        cancellationTokenSource.Dispose();
        _cancellationTokenSource = null;
    }

    private void OnTimerTick()
    {
        // Starting from 30, the 30th tick brings the count to 0 and closes the dialog as
        // cancelled.
        _autoCloseSecondsRemain -= 1;
        if (_autoCloseSecondsRemain <= 0)
            Close(ModalResult.Cancel);
    }
}
