using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Editor;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Provides ability to search pageset by name and select one or more pages.
    /// </summary>
    public class PagePickerViewModel : SnapViewModelBase, IEditorViewModel, ILocalizable, IDisposable
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PagePickerViewModel>>();

        private readonly CommandDictionary _commands;
        private readonly bool _includeToolBar;
        private readonly IEnumerable<Guid> _initialSelection;
        private readonly PageSetLicensingHelper _pageSetLicensingHelper;
        private readonly ObservableCollection<LockablePageInfo> _selectedPages = new ObservableCollection<LockablePageInfo>();
        protected readonly string _parentTitleKey;
        private readonly bool _showDRMDialog;
        protected readonly string _titleKey;
        private string[] _alphaIndex;
        private IPageSetEditor _editor;
        /// <summary>
        /// A table of the first page index for each entry of the alpha index.
        /// Entries for which no page was found stay -1.
        /// </summary>
        private int[] _pageIndex;
        private string _searchTerm;
        private SingleThreadedTaskQueue _searchThread;
        private PageSort _sort;
        private string _parentTitle;
        private string _title;
        private IReadOnlyList<LockablePageInfo> _pageInfos;
        private string _searchPlaceholderText;
        private string _pageSortAllText;
        private string _pageSortRecentText;
        private bool _clearSelectionOnSearch;

        public PagePickerViewModel(IPageSetEditor editor, string titleKey, 
                                   string parentTitleKey, CollectionSelectionMode selectionMode, 
                                   IEnumerable<Guid> initialSelection = null, bool showDRMDialog = false,
                                   bool includeToolBar = false)
        {
            this.Editor = editor;
            _titleKey = titleKey;
            _parentTitleKey = parentTitleKey;
            SelectionMode = selectionMode;
            _initialSelection = initialSelection;
            _showDRMDialog = showDRMDialog;
            _includeToolBar = includeToolBar;

            _searchThread = new SingleThreadedTaskQueue("PageSearch");
            _commands = new CommandDictionary();

            // A read-only view over _selectedPages. Selection changes only through the select and
            // unselect methods.
            SelectedPages = new ReadOnlyObservableCollection<LockablePageInfo>(_selectedPages);
            Localize();

            // Requires a non-null editor. The helper calls UpdatePageInfos once with initialCall
            // set to fill the list and apply the initial selection. Later calls re-run the current
            // search.
            _pageSetLicensingHelper = new PageSetLicensingHelper(Editor.PageSet, LockablePageInfo.ConvertToLockablePageInfo, UpdatePageInfos, _includeToolBar);
        }

        public PagePickerViewModel(IPageSetEditor editor, string titleKey, 
                                   string parentTitleKey, Guid initialSelection, bool showDRMDialog = false) 
            : this(editor, titleKey, parentTitleKey, CollectionSelectionMode.Single, new List<Guid>{ initialSelection }, showDRMDialog)
        { }

        public PagePickerViewModel(IPageSetEditor editor, string titleKey, 
                                   string parentTitleKey, IEnumerable<Guid> initialSelection,  bool showDRMDialog = false)
            : this(editor, titleKey, parentTitleKey, CollectionSelectionMode.Multiple, initialSelection, showDRMDialog)
        { }

        public string ParentTitle
        {
            get { return _parentTitle; }
            set
            {
                // Ordinal comparison prevents redundant change notifications when the text is
                // unchanged.
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                    return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public CollectionSelectionMode SelectionMode { get; }

        public IReadOnlyList<LockablePageInfo> PageInfos
        {
            get { return _pageInfos; }
            set
            {
                if (Equals(_pageInfos, value))
                    return;
                _pageInfos = value;
                RaisePropertyChanged(() => PageInfos);
            }
        }

        public string SearchPlaceholderText
        {
            get { return _searchPlaceholderText; }
            private set
            {
                if (string.Equals(_searchPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _searchPlaceholderText = value;
                RaisePropertyChanged(() => SearchPlaceholderText);
            }
        }

        public string PageSortAllText
        {
            get { return _pageSortAllText; }
            private set
            {
                if (string.Equals(_pageSortAllText, value, StringComparison.Ordinal))
                    return;
                _pageSortAllText = value;
                RaisePropertyChanged(() => PageSortAllText);
            }
        }

        public string PageSortRecentText
        {
            get { return _pageSortRecentText; }
            private set
            {
                if (string.Equals(_pageSortRecentText, value, StringComparison.Ordinal))
                    return;
                _pageSortRecentText = value;
                RaisePropertyChanged(() => PageSortRecentText);
            }
        }


        public bool ClearSelectionOnSearch
        {
            get { return _clearSelectionOnSearch; }
            set
            {
                if (_clearSelectionOnSearch == value) return;
                _clearSelectionOnSearch = value;
                RaisePropertyChanged(() => ClearSelectionOnSearch);
            }
        }

        /// <summary>
        /// The sort command is always enabled. Choosing the current sort does nothing because the
        /// Sort setter ignores equal values.
        /// </summary>
        public ICommand PageSortCommand => _commands.Get<PageSort>(
            sort => Sort = sort, sort => true);

        [PropertyChanged.DoNotCheckEquality]
        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                // There is no equality check, so setting the same term still re-queries and, if
                // enabled, clears the selection.
                _searchTerm = value;
                RaisePropertyChanged(() => SearchTerm);
                RefreshListOnSearchOrFilter();
            }
        }

        public PageSort Sort
        {
            get { return _sort; }
            set
            {
                if (_sort == value)
                    return;

                _sort = value;
                // Raised because AlphaIndex depends on the sort, even though its own setter was
                // not used.
                RaisePropertyChanged(() => AlphaIndex);
                RaisePropertyChanged(() => Sort);
                RefreshListOnSearchOrFilter();
            }
        }

        public string[] AlphaIndex
        {
            get
            {
                // AlphaIndex is null unless sorting is All (A-Z), so the letter selector only
                // appears for that sort.
                if (_sort != PageSort.All)
                    return null;
                return _alphaIndex;
            }
            private set
            {
                if (Equals(_alphaIndex, value))
                    return;
                _alphaIndex = value;
                RaisePropertyChanged(() => AlphaIndex);
            }
        }

        public ReadOnlyObservableCollection<LockablePageInfo> SelectedPages { get; }

        public void Dispose()
        {
            _pageSetLicensingHelper.Dispose();
            // Nulling the queue makes any pending StartSearchThreadAsync return without querying.
            _searchThread?.Dispose();
            _searchThread = null;

            GC.SuppressFinalize(this);
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                    return;
                _editor = value;
                RaisePropertyChanged(() => Editor);
                // The constructor sets Editor before the queue and licensing helper exist. The
                // query started here only reaches them after the 750 ms delay, by which time
                // construction has finished.
                if (_editor != null)
                    DoQuery(_searchTerm, _sort).FireAndForget(_logger);
            }
        }

        public void Localize()
        {
            if (!string.IsNullOrEmpty(_titleKey))
            {
                Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            }

            if (!string.IsNullOrEmpty(_parentTitleKey))
            {
                ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            }

            SearchPlaceholderText = Strings.SearchPlaceholderText;
            PageSortAllText = Strings.PageSort_All;
            PageSortRecentText = Strings.PageSort_RecentlyOpened;
            // Split afresh on every localisation. A new array always differs by reference, so the
            // index is always re-raised.
            AlphaIndex = Strings.PageAlphaIndex.Split(',');
        }

        public void Subscribe(NotifyCollectionChangedEventHandler onSelectionChanged)
        {
            // ReadOnlyObservableCollection exposes CollectionChanged publicly only through the
            // interface, hence the cast.
            if (onSelectionChanged != null) ((INotifyCollectionChanged)SelectedPages).CollectionChanged += onSelectionChanged;
        }

        public void UnSubscribe(NotifyCollectionChangedEventHandler onSelectionChanged)
        {
            if (onSelectionChanged != null) ((INotifyCollectionChanged)SelectedPages).CollectionChanged -= onSelectionChanged;
        }

        /// <summary>
        /// Toggle the selection for the passed in page.
        /// Note that it assumes that the page is from the "search response" only
        /// </summary>
        /// <param name="page"></param>
        public async Task ToggleSelectionAsync(LockablePageInfo page)
        {
            // Relies on IsSelected being in step with SelectedPages.
            if (page.IsSelected)
                UnSelect(page);
            else
                await SelectPageAsync(page);
        }

        public async Task SelectPageAsync(LockablePageInfo page)
        {
            //If the page is null or it's already selected, then we just exit.
            if (page == null || _selectedPages.Contains(page))
                return;

            // With the licence dialog enabled, even a single page goes through the licence check.
            if (_showDRMDialog)
                await SelectMultiplePagesAsync(new[] { page });
            else
                SelectAfterLicense(page);
        }

        /// <summary>
        /// Selects an item that is displayed in the list. Used when a new list of items is selected.
        /// If an ID is not in the list it will not be selected.
        /// </summary>
        /// <param name="idsToSelect"></param>
        /// <returns></returns>
        public async Task SelectMultipleIdsAsync(IEnumerable<Guid> idsToSelect)
        {
            // Only ids present in the current PageInfos are selected; unknown ids are ignored.
            if (idsToSelect == null || idsToSelect.Count() == 0)
                return;

            List<LockablePageInfo> pagesToSelect = new List<LockablePageInfo>();
            foreach (Guid id in idsToSelect)
            {
                LockablePageInfo pageToSelect = PageInfos.FirstOrDefault((page) => page.PageUniqueId == id);
                if (pageToSelect != null)
                    pagesToSelect.Add(pageToSelect);
            }

            await SelectMultiplePagesAsync(pagesToSelect);
        }

        public async Task SelectMultiplePagesAsync(IEnumerable<LockablePageInfo> pageInfos)
        {
            if (pageInfos == null)
                return;

            //Filter out those already selected
            var pagesToSelect = pageInfos.Where(pi => !pi.IsSelected);

            //If there are no pages we're going to select, then there's nothing to do!
            if (pagesToSelect.Count() == 0)
                return;

            // With the licence dialog, only pages the helper approves reach SelectAfterLicense.
            if (_showDRMDialog)
                await _pageSetLicensingHelper.TrySelectMultiplePagesAsync(pagesToSelect, (pageInfo) =>
                {
                    SelectAfterLicense(pageInfo);
                }, showTamperedDialog: true);
            else
            {
                // The filter is lazy and is re-evaluated here. A page listed twice is added once,
                // because SelectAfterLicense sets IsSelected before the duplicate is tested.
                foreach (var pageInfo in pagesToSelect)
                    SelectAfterLicense(pageInfo);
            }
        }

        public void UnSelect(LockablePageInfo pageInfo)
        {
            if (pageInfo == null)
                return;

            // IndexOf uses equality, so the instance passed in may differ from the stored one.
            // Both are cleared.
            int indexInResults = _selectedPages.IndexOf(pageInfo);
            pageInfo.IsSelected = false;
            if (indexInResults >= 0)
            {
                _selectedPages[indexInResults].IsSelected = false;
                _selectedPages.RemoveAt(indexInResults);
            }

            //Deselect it from the scroller just to get the UI in sync. As in case of 0 scrolled pages.
            LockablePageInfo scrolledItem = PageInfos.FirstOrDefault(p => p.Equals(pageInfo));
            // The list may hold yet another equal instance, so it is cleared too to keep the view
            // in step.
            if(scrolledItem != null)
                scrolledItem.IsSelected = false;
        }

        public void ClearSelection()
        {
            foreach(var p in _selectedPages)
            {
                p.IsSelected = false;
            }
            _selectedPages.Clear();
        }

        /// <summary>
        /// Given an index position in the selector, returns the page index
        /// </summary>
        /// <param name="alphaIndex">Index number from the slider in list of select chars</param>
        /// <returns>First page index in the list of char</returns>
        public int GetPageIndexFromAlphaIndex(int alphaIndex)
        {
            // Returns -1 for an out-of-range index, before any alphabetical query has run, or when
            // no page starts with that entry.
            if (_pageIndex == null || alphaIndex < 0 || alphaIndex >= _pageIndex.Length)
                return -1;

            return _pageIndex[alphaIndex];
        }

        private void UpdatePageInfos(IReadOnlyList<LockablePageInfo> pageInfos, bool initialCall)
        {
            if (initialCall)
            {
                PageInfos = pageInfos;

                //Pre-select the initial selection if there is one.
                if(_initialSelection != null && _initialSelection.Count() > 0)
                {
                    // Single mode uses only the first id. If that page is not listed,
                    // SelectPageAsync receives null and does nothing.
                    if (SelectionMode == CollectionSelectionMode.Single)
                    {
                        SelectPageAsync(PageInfos.FirstOrDefault(
                            (page) => page.PageUniqueId == _initialSelection.First())).FireAndForget(_logger);
                    }
                    else
                    {
                        SelectMultipleIdsAsync(_initialSelection).FireAndForget(_logger);
                    }
                }
            }
            else
            {
                // Later updates re-run the current term and sort immediately, skipping the typing
                // delay.
                StartSearchThreadAsync(_searchTerm, _sort).FireAndForget(_logger);
            }
        }

        private void SelectAfterLicense(LockablePageInfo pageInfo)
        {
            // Single mode replaces slot 0 in place, raising one Replace change instead of Remove
            // plus Add. The old page is deselected both in the selection and in the list.
            if (SelectionMode == CollectionSelectionMode.Single)
            {
                var selectedItem = _selectedPages.FirstOrDefault();
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = false;

                    LockablePageInfo scrolredItem = PageInfos.FirstOrDefault(p => p.Equals(selectedItem));
                    if (scrolredItem != null)
                        scrolredItem.IsSelected = false;

                    _selectedPages[0] = pageInfo;
                }
                else
                {
                    _selectedPages.Add(pageInfo);
                }
            }
            else
            {
                _selectedPages.Add(pageInfo);
            }

            // Set after the collection changes, so the page and its list copy end up selected
            // together.
            pageInfo.IsSelected = true;

            //Set the newly selected item to also be selected in the scroller.
            LockablePageInfo scrollerItem = PageInfos.FirstOrDefault(p => p.Equals(pageInfo));
            if (scrollerItem != null)
                scrollerItem.IsSelected = true;
        }

        private void RefreshListOnSearchOrFilter()
        {
            // Clearing happens before the query so the old selection does not carry over into new
            // results.
            if (ClearSelectionOnSearch)
                ClearSelection();
            DoQuery(_searchTerm, _sort).FireAndForget(_logger);
        }

        /// <summary>
        /// Start the search query after a delay to throttle queries while the user is typing
        /// </summary>
        /// <returns></returns>
        private async Task DoQuery(string searchTerm, PageSort sort)
        {
            // Throttles queries while the user types. Queries that go stale during these 750 ms
            // are dropped in StartSearchThreadAsync.
            await Task.Delay(750);

            //start the search query after a delay to throttle the queries.
            await StartSearchThreadAsync(searchTerm, sort);
        }

        /// <summary>
        /// Stale-request guard: every keystroke schedules a query, but after the delay only the one
        /// whose term and sort still match the current state runs. A disposed view model (null
        /// queue) also drops pending queries.
        /// </summary>
        private async Task StartSearchThreadAsync(string searchTerm, PageSort sort)
        {
            //This has to happen after the delay because it's possible that we have missed the first time around
            //eg. user: r, then a second later rityukjnh
            //(user stops typing, trigger new search, then resumes tpying)
            //^ In the case above, we get the results for "r" and never show "rityukjnh"

            //The result fo this test means that in the above case, at 1 second the first search returns
            //r so "rityukjnh" becomes invalid. a second later the second returns rityukjnh.

            //Conclusion, ignore the search if the search term has changed during the delay!

            //If this query is handling old data or if the search thread is disposed then 
            //just ignore the request.
            if (searchTerm != SearchTerm || sort != _sort || _searchThread == null)
                return;

            //This needs to throttle calls too, when there's multiple calls, it chokes the application.
            //It should only search for one term ever
            List<LockablePageInfo> pageInfos = await _searchThread.Run(
                () => {
                    // Runs on the single-threaded queue, so only one page query executes at a
                    // time.
                    List<PageInfo> newPageInfos = PageSetQueries.GetPageInfo(_editor.PageSet,
                        searchTerm, _sort, _includeToolBar);

                    // A null result propagates, and PageInfos becomes null.
                    if (newPageInfos == null)
                        return null;

                    var pageInfosFlushConcurrency = new List<LockablePageInfo>();

                    foreach (var pageInfo in newPageInfos)
                        pageInfosFlushConcurrency.Add(_pageSetLicensingHelper.GetLockablePageInfoAsync(pageInfo));

                    // now build the page index, note it does not actual build the table only the page indexes for the 
                    // alpha characters
                    BuildPageIndex(pageInfosFlushConcurrency);
                    // The index is built before the stub is added, so the "no results" placeholder
                    // never gets an index slot. The list shown is never empty.
                    if (pageInfosFlushConcurrency.Any() == false)
                        pageInfosFlushConcurrency.Add(new NoResultsPageInfoStub(_editor.PageSet));

                    return pageInfosFlushConcurrency;
                });

            // PageInfos is bound to the view, so it is assigned on the main thread. The explicit
            // raise still notifies when the setter skipped, for example when both the old and new
            // values are null.
            base.InvokeOnMainThread(() => {
                PageInfos = pageInfos;
                RaisePropertyChanged(nameof(PageInfos));
            });
        }

        /// <summary>
        /// Goes through the pageinfo list and, for each alphabetic character, it 
        /// adds a reference (offset) to the first page when sorting by A-Z
        /// </summary>
        /// <param name="pages"></param>
        private void BuildPageIndex(IReadOnlyList<LockablePageInfo> pages)
        {
            //This should only be called when sorting is alphabetical
            if (_sort != PageSort.All)
                return;

            // The table is rebuilt on every alphabetical query and always has one slot per
            // alpha-index entry. Slots stay -1 until a page is found.
            _pageIndex = new int[_alphaIndex.Length];
            for (int i = 0; i < _alphaIndex.Length; i++)
                _pageIndex[i] = -1;

            int pageIndex = 0;
            foreach (LockablePageInfo pi in pages)
            {
                //Store whether this letter/digit has been found
                bool found = false;

                //Get the first text element of the page name, treating a missing name as empty.
                string firstChar = StringInfo.GetNextTextElement(pi.PageName ?? string.Empty, 0);

                //See if this string starts with the character in each page index
                for (int i = 0; i < _alphaIndex.Length; i++)
                {
                    // The whole first text element is compared, so an entry only matches if it is
                    // itself a single text element. The comparison ignores case under the current
                    // culture, so "apple" matches "A".
                    if (string.Equals(firstChar, _alphaIndex[i], StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (_pageIndex[i] == -1)
                            _pageIndex[i] = pageIndex;
                        found = true;
                        break;
                    }
                }

                //If we didn't find a valid page, then assume it starts with a symbol (probably a quote)
                if (!found && _pageIndex[_pageIndex.Length - 1] == -1)
                    _pageIndex[_pageIndex.Length - 1] = pageIndex;

                pageIndex++;
            }
        }
    }
}
