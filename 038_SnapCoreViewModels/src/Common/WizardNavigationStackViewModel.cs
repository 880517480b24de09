/*
 * Keeps an ordered list of wizard pages plus a cursor marking the page on screen, and the entries
 * after the cursor form a forward stack that can be revisited without being rebuilt. Each move
 * calls OnNavigatingFrom on the page being left, moves the index, calls OnNavigatingTo on the new
 * page, then publishes a new WizardNavigationItem tagged with the direction. Push disposes and
 * drops every page ahead of the cursor before appending, so branching from an earlier page
 * discards the old path. The editor, localization and disposal are each fanned out to every page
 * currently held in the list.
 */
using System;
using System.Collections.Generic;
using Snap.Core.DataModel;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common;

public class WizardNavigationStackViewModel : SnapViewModelBase, ILocalizable, IDisposable
{
    /// <summary>
    /// Optional callback run after a forward page is disposed by Push or RemoveFromForwardStack;
    /// Dispose of the whole stack does not invoke it.
    /// </summary>
    private readonly Action<WizardPageViewModelBase> _onPageDisposed;

    private IPageSetEditor _editor;
    private WizardNavigationItem _currentPage;
    private int _currentIndex;

    public WizardNavigationStackViewModel(WizardPageViewModelBase firstPage, Action<WizardPageViewModelBase> onPageDisposed = null)
        : this(new[] { firstPage }, onPageDisposed)
    { }

    /// <summary>
    /// The last initial page becomes current and the earlier ones become back history, so three
    /// pages give index 2. An empty sequence leaves the index at -1 and the indexer throws. Only
    /// the current page receives OnNavigatingTo, and no editor is passed to the pages here.
    /// </summary>
    public WizardNavigationStackViewModel(IEnumerable<WizardPageViewModelBase> initialPages, Action<WizardPageViewModelBase> onPageDisposed = null)
    {
        _onPageDisposed = onPageDisposed;

        _pageStack.AddRange(initialPages);

        CurrentIndex = _pageStack.Count - 1;

        var currentPage = _pageStack[CurrentIndex];
        currentPage.OnNavigatingTo();
        CurrentPage = new WizardNavigationItem(currentPage, WizardNavigationType.New);
    }

    /// <summary>
    /// Field initializers run before the constructor body even though this one appears below it, so
    /// the list exists when AddRange runs.
    /// </summary>
    private readonly List<WizardPageViewModelBase> _pageStack = new();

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

            // Only pages already in the list receive the editor; pages pushed later are not given
            // it by this class.
            foreach (var page in _pageStack)
            {
                page.TrySetPageSetEditor(value);
            }
        }
    }

    public IReadOnlyList<WizardPageViewModelBase> Stack => _pageStack;

    public WizardNavigationItem CurrentPage
    {
        get => _currentPage;
        private set
        {
            if (EqualityComparer<WizardNavigationItem>.Default.Equals(_currentPage, value))
            {
                return;
            }

            _currentPage = value;
            RaisePropertyChanged(nameof(CurrentPage));
        }
    }

    public bool CanNavigateBack => CurrentIndex > 0;

    public bool CanNavigateForward => CurrentIndex < _pageStack.Count - 1;
    public int CurrentIndex
    {
        get => _currentIndex;
        private set
        {
            if (_currentIndex == value)
            {
                return;
            }

            _currentIndex = value;
            // Both Can flags are derived from the index, so their change notifications are raised
            // together with it.
            RaisePropertyChanged(nameof(CanNavigateBack));
            RaisePropertyChanged(nameof(CanNavigateForward));
            RaisePropertyChanged(nameof(CurrentIndex));
        }
    }

    /// <summary>
    /// Disposes every page, including those behind the cursor, then empties the list.
    /// </summary>
    public void Dispose()
    {
        foreach (var page in _pageStack)
        {
            page.Dispose();
        }

        _pageStack.Clear();

        GC.SuppressFinalize(this);
    }

    public void Localize()
    {
        foreach (var page in _pageStack)
        {
            page.TryLocalize();
        }
    }

    public void NavigateForward()
    {
        if (!CanNavigateForward)
        {
            return;
        }

        // The page being left is notified while it is still current, before the index moves.
        CurrentPage.ViewModel.OnNavigatingFrom();

        CurrentIndex++;

        _pageStack[CurrentIndex].OnNavigatingTo();
        CurrentPage = new WizardNavigationItem(_pageStack[CurrentIndex], WizardNavigationType.Forward);
    }

    /// <summary>
    /// Returns null at the end of the list instead of throwing.
    /// </summary>
    public WizardPageViewModelBase PeekNextPage()
    {
        return CurrentIndex < _pageStack.Count - 1
            ? _pageStack[CurrentIndex + 1]
            : null;
    }

    public WizardPageViewModelBase PeekPreviousPage()
    {
        return CurrentIndex > 0
            ? _pageStack[CurrentIndex - 1]
            : null;
    }

    /// <summary>
    /// Example: with pages [A,B,C] and A current, Push(D) disposes B and C, leaves [A,D], then
    /// NavigateForward makes D current at index 1.
    /// </summary>
    public void Push(WizardPageViewModelBase newPage)
    {
        if (newPage == null)
        {
            throw new ArgumentNullException(nameof(newPage));
        }

        ClearPagesForwardOfCurrentIndex();

        _pageStack.Add(newPage);

        NavigateForward();
    }

    public void NavigateBack()
    {
        if (!CanNavigateBack)
        {
            return;
        }

        CurrentPage.ViewModel.OnNavigatingFrom();

        CurrentIndex--;

        _pageStack[CurrentIndex].OnNavigatingTo();
        CurrentPage = new WizardNavigationItem(_pageStack[CurrentIndex], WizardNavigationType.Back);
    }

    /// <summary>
    /// Jumps straight to the page's index in one move, so any pages in between get no navigation
    /// calls and stay in the list as the forward stack. It returns silently when there is no back
    /// history or the page is not found.
    /// </summary>
    public void NavigateBackTo(WizardPageViewModelBase page)
    {
        if (!CanNavigateBack)
        {
            return;
        }

        var index = _pageStack.IndexOf(page);
        if (index < 0)
        {
            return;
        }

        CurrentPage.ViewModel.OnNavigatingFrom();

        CurrentIndex = index;

        _pageStack[CurrentIndex].OnNavigatingTo();
        CurrentPage = new WizardNavigationItem(_pageStack[CurrentIndex], WizardNavigationType.Back);
    }

    /// <summary>
    /// IndexOf returns -1 for a missing page, which is never greater than CurrentIndex, so missing,
    /// current and earlier pages all return false. Only pages ahead of the cursor are removed and
    /// disposed.
    /// </summary>
    public bool RemoveFromForwardStack(WizardPageViewModelBase page)
    {
        if (page == null)
        {
            return false;
        }

        var index = _pageStack.IndexOf(page);

        if (index <= CurrentIndex)
        {
            return false;
        }

        _pageStack.RemoveAt(index);
        page.Dispose();
        _onPageDisposed?.Invoke(page);
        return true;
    }

    private void ClearPagesForwardOfCurrentIndex()
    {
        // Each page is disposed and reported before the removal, while it can still be read from
        // the list.
        for (var index = CurrentIndex + 1; index < _pageStack.Count; ++index)
        {
            _pageStack[index].Dispose();
            _onPageDisposed?.Invoke(_pageStack[index]);
        }

        // Removes the whole tail in one call; with 4 pages and index 1 it removes 2 entries
        // starting at index 2.
        _pageStack.RemoveRange(CurrentIndex + 1, _pageStack.Count - (CurrentIndex + 1));
    }
}
