namespace Snap.Core.ViewModels.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    using MvvmCross.Commands;

    using Snap.Core.Common;
    using Snap.Core.DataModel;
    using Snap.Core.Locale;
    using Snap.Core.Utilities;
    using Snap.Core.ViewModels.Utilities;

    /// <summary>
    /// View model providing the capability to edit the pages within a page set.
    /// </summary>
    public class PagesPickerViewModel : SnapViewModelBase, IUnconventionalDisposableViewModel
    {
        /// <summary>
        /// The subscription to the page info list that has been selected from the page picker.
        /// </summary>
        private IDisposable _pagesSubscription;
        /// <summary>
        /// Mirror of the picker's selection in the order pages were selected. It is written only by
        /// the constructor seed and OnPageSelectionChanged, and exposed read-only through
        /// SelectedPages.
        /// </summary>
        private readonly ObservableCollection<PageInfo> _selectedPages = new ();
        /// <summary>
        /// Set for the whole of SelectAllAsync so the command's CanExecute stays false while
        /// SelectMultiplePagesAsync is being awaited, blocking a second toggle.
        /// </summary>
        private bool _selectAllInProgress;
        private IPageSetEditor _editor;
        private PagePickerViewModel _pagePickerViewModel;
        private bool _showSelectAllCheckmark;
        private string _selectAllText;
        private string _pageCountText;
        private bool _showSelectAll = true;
        private bool _unconventionalDisposing;

        /// <summary>
        /// Initializes a new instance of the <see cref="PagesPickerViewModel"/> class.
        /// </summary>
        /// <param name="editor">The editor to use for editing the pages.</param>
        /// <param name="initialSelection">The initial selection.</param>
        /// <param name="checkLicense">A value indicating whether to check the license.</param>
        public PagesPickerViewModel(IPageSetEditor editor, IEnumerable<Guid> initialSelection = null, bool checkLicense = false)
        {
            Editor = editor;
            SelectedPages = new ReadOnlyObservableCollection<PageInfo>(_selectedPages);

            // The selection is not cleared on search, so SelectedPages can hold pages that are not
            // in the current PageInfos. AreAllPagesSelectedForCurrentTab therefore checks only the
            // listed pages.
            PagePickerViewModel = new PagePickerViewModel(Editor, null, null, initialSelection: initialSelection, showDRMDialog: checkLicense) { ClearSelectionOnSearch = false };

            // Seed the mirror from the picker's current selection, which already reflects
            // initialSelection. Changes after this point arrive only through
            // OnPageSelectionChanged.
            foreach (var pageInfo in PagePickerViewModel.SelectedPages)
            {
                _selectedPages.Add(pageInfo);
            }

            PagePickerViewModel.Subscribe(OnPageSelectionChanged);

            SelectAllCommand = new MvxAsyncCommand(SelectAllAsync, () => !_selectAllInProgress);

            UnSelectCommand = new MvxCommand<LockablePageInfo>(pageInfo => PagePickerViewModel.UnSelect(pageInfo));

            // Recomputes the checkmark whenever the displayed PageInfos list is replaced. The
            // handle is disposed in Dispose.
            _pagesSubscription = PagePickerViewModel.SafeWeakSubscribe<IReadOnlyList<LockablePageInfo>>(nameof(PagePickerViewModel.PageInfos), OnDisplayedPagesChanged);

            // Besides the labels, this sets the first PageCountText, e.g. "0 Pages".
            Localize();
        }

        /// <summary>
        /// Gets the editor that is used to edit the pages.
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
            }
        }

        /// <summary>
        /// Gets the view model for the page pick list shown when adding new pages to a pageset.
        /// </summary>
        public PagePickerViewModel PagePickerViewModel
        {
            get => _pagePickerViewModel;
            private set
            {
                if (Equals(_pagePickerViewModel, value))
                {
                    return;
                }

                _pagePickerViewModel = value;

                RaisePropertyChanged(() => PagePickerViewModel);
            }
        }

        /// <summary>
        /// Gets a read-only collection of selected pages in the order that they were selected.
        /// </summary>
        public ReadOnlyObservableCollection<PageInfo> SelectedPages { get; }

        /// <summary>
        /// Gets the command the is called when a selected page is no longer needed.
        /// </summary>
        /// <remarks>
        /// The parameter passed into this command is a page that was previously selected.
        /// </remarks>
        public IMvxCommand UnSelectCommand { get; }

        /// <summary>
        /// Gets a value indicating whether to display the select all checkmark.
        /// </summary>
        public bool ShowSelectAllCheckmark
        {
            get => _showSelectAllCheckmark;
            private set
            {
                if (_showSelectAllCheckmark == value)
                {
                    return;
                }

                _showSelectAllCheckmark = value;

                RaisePropertyChanged(() => ShowSelectAllCheckmark);
            }
        }

        /// <summary>
        /// Gets the text for the select all button.
        /// </summary>
        public string SelectAllText
        {
            get => _selectAllText;
            private set
            {
                if (string.Equals(_selectAllText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectAllText = value;

                RaisePropertyChanged(() => SelectAllText);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the select all pages button should be displayed.
        /// </summary>
        public bool ShowSelectAll
        {
            get => _showSelectAll;
            set
            {
                if (_showSelectAll == value)
                {
                    return;
                }

                _showSelectAll = value;

                RaisePropertyChanged(() => ShowSelectAll);
            }
        }

        /// <summary>
        /// Gets the selected page count.
        /// </summary>
        public string PageCountText
        {
            get => _pageCountText;
            private set
            {
                if (string.Equals(_pageCountText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageCountText = value;

                RaisePropertyChanged(() => PageCountText);
            }
        }

        /// <summary>
        /// Gets the command to execute when the user wants to toggle the select all pages function.
        /// </summary>
        public IMvxCommand SelectAllCommand { get; }

        /// <summary>
        /// Provides the localized values for the strings used by the page editor component's UI.
        /// </summary>
        public void Localize()
        {
            // PagePickerViewModel is null after UnconventionalDispose, hence the null check.
            PagePickerViewModel?.Localize();
            SelectAllText = Strings.SelectAllButtonLabel;

            UpdatePageCountText();
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="PagesPickerViewModel" /> is being
        /// disposed as a result of its parent <see cref="SnapViewModelBase" /> not disposing
        /// correctly.
        /// </summary>
        public bool UnconventionalDisposing
        {
            get => _unconventionalDisposing;
            private set
            {
                if (_unconventionalDisposing == value)
                {
                    return;
                }

                _unconventionalDisposing = value;

                RaisePropertyChanged(() => UnconventionalDisposing);
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        public void UnconventionalDispose()
        {
            Dispose(true, true);
        }

        /// <summary>
        /// Sets the initially selected pages.
        /// </summary>
        /// <param name="selectedPages">The initially selected pages.</param>
        /// <returns>A task for synchronization.</returns>
        public Task SelectPagesAsync(IEnumerable<Guid> selectedPages)
        {
            return PagePickerViewModel.SelectMultipleIdsAsync(selectedPages);
        }

        /// <summary>
        /// Subscribe for selection changes in the view model.
        /// </summary>
        /// <param name="onSelectionChanged">The action to take when the selection changes.</param>
        public void Subscribe(NotifyCollectionChangedEventHandler onSelectionChanged)
        {
            if (onSelectionChanged != null)
            {
                ((INotifyCollectionChanged)SelectedPages).CollectionChanged += onSelectionChanged;
            }
        }

        /// <summary>
        /// Removes a subscription for selection changes in the view model.
        /// </summary>
        /// <param name="onSelectionChanged">The action to remove from the changes.</param>
        public void UnSubscribe(NotifyCollectionChangedEventHandler onSelectionChanged)
        {
            if (onSelectionChanged != null)
            {
                ((INotifyCollectionChanged)SelectedPages).CollectionChanged -= onSelectionChanged;
            }
        }

        /// <summary>
        /// A normal Dispose only detaches this object's handlers and leaves the picker running.
        /// Only the unconventional path disposes the picker and sets it to null.
        /// UnconventionalDisposing is true just for the span of that teardown, so observers can
        /// tell it apart.
        /// </summary>
        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            if (!disposing)
            {
                return;
            }

            PagePickerViewModel?.UnSubscribe(OnPageSelectionChanged);

            _pagesSubscription?.Dispose();
            _pagesSubscription = null;

            if (unconventionalDispose)
            {
                UnconventionalDisposing = true;

                PagePickerViewModel?.Dispose();
                PagePickerViewModel = null;

                UnconventionalDisposing = false;
            }
        }

        /// <summary>
        /// Toggles the selection. If every listed page is selected, each one is unselected.
        /// Otherwise the whole selection is cleared first, including pages not currently listed,
        /// and then every listed page is selected.
        /// </summary>
        private async Task SelectAllAsync()
        {
            _selectAllInProgress = true;
            SelectAllCommand.RaiseCanExecuteChanged();

            if (ShowSelectAllCheckmark)
            {
                foreach (var pageInfo in PagePickerViewModel.PageInfos)
                {
                    PagePickerViewModel.UnSelect(pageInfo);
                }
            }
            else
            {
                PagePickerViewModel.ClearSelection();
                // If the list holds a NoResultsPageInfoStub equal to one built for this PageSet,
                // nothing is selected after the clear, so the placeholder is never counted as a
                // page.
                var hasNoResults = PagePickerViewModel.PageInfos.Where(x => x.Equals(new NoResultsPageInfoStub(Editor.PageSet))).Any();

                if (!hasNoResults)
                {
                    await PagePickerViewModel.SelectMultiplePagesAsync(PagePickerViewModel.PageInfos);
                }
            }

            _selectAllInProgress = false;
            SelectAllCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Applies each source change to the mirror. Removals go by item, not by index.
        /// </summary>
        private void OnPageSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    foreach (var pageInfo in e.NewItems.Cast<PageInfo>())
                    {
                        _selectedPages.Add(pageInfo);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:

                    foreach (var pageInfo in e.OldItems.Cast<PageInfo>())
                    {
                        _selectedPages.Remove(pageInfo);
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:

                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        // Assigning by NewStartingIndex relies on the mirror holding the same
                        // items in the same order as the source.
                        _selectedPages[e.NewStartingIndex + i] = (PageInfo)e.NewItems[i];
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:

                    _selectedPages.Clear();

                    break;
            }

            UpdateSelectAllState();
            UpdatePageCountText();
        }

        private void OnDisplayedPagesChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateSelectAllState();
        }

        private void UpdateSelectAllState()
        {
            ShowSelectAllCheckmark = AreAllPagesSelectedForCurrentTab();
            // Raised again unconditionally, because the setter raises only when the value changes.
            // Bindings re-read it either way.
            RaisePropertyChanged(nameof(ShowSelectAllCheckmark));
        }

        private bool AreAllPagesSelectedForCurrentTab()
        {
            // The Count check makes an empty list give false, since All on an empty sequence is
            // true. The checkmark is therefore off when nothing is listed.
            return PagePickerViewModel.PageInfos.Count > 0 && PagePickerViewModel.PageInfos.All(p => SelectedPages.Contains(p));
        }

        private void UpdatePageCountText()
        {
            // Examples: 1 selected gives "1 " + Strings.Page, while 0 or 3 selected use
            // Strings.Pages.
            PageCountText = string.Format("{0} {1}", _selectedPages.Count, _selectedPages.Count == 1 ? Strings.Page : Strings.Pages);
        }
    }
}
