/*
 * Tracks page navigation within a page set as a stack whose first element is the current page,
 * with an optional bookmark for temporary visits. Every move records the old current page, changes
 * the stack, and then calls CurrentPageChanged. That call stamps access time, swaps page
 * visibility, refreshes the home and keyboard flags, and raises PropertyChanged. Initialize must
 * run before any other member, because it creates the stack and subscribes weakly to the page
 * set's home-page and keyboard-page changes; Dispose releases those subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PropertyChanged;
using Snap.Core.EntityModel;
using Snap.Core.WeakSubscription;

namespace Snap.Core.DataModel.Impl
{
    public class PageSetNavigator : INotifyPropertyChanged, IPageSetNavigator, IDisposable
    {
	    public event PropertyChangedEventHandler PropertyChanged;
	    
        /// <summary>
        /// Null only when the stack is empty; the previous page is read at index 1.
        /// </summary>
        public Page CurrentPage => _navigationStack.FirstOrDefault();

        IDisposable _homePageSubscription;
        IDisposable _keyboardPageSubscription;

        PageStack _navigationStack;
        IPageSet _pageSet;

        public ObservableCollection<Page> NavigationStack => _navigationStack;
        public bool InVisitMode => _navigationStack.HasBookmark;

        public IPageSet PageSet => _pageSet;

        public bool CanNavigateHome()
        {
            // Home is reachable when there is history to unwind or when the only page is not the
            // active home page.
            return (NavigationStack.Count > 1 || !IsOnPageSetHome);
        }

        public bool CanNavigateBack()
        {
            return (NavigationStack.Count > 1);
        }

        public void ReturnFromVisit()
        {
            if (InVisitMode)
            {
                var previousCurrentPage = CurrentPage;
                // Drops the pages pushed since the first visit began, then notifies with the page
                // that was showing before.
                _navigationStack.PopToBookmark();
                CurrentPageChanged(previousCurrentPage, true);
            }
        }

        public void CancelVisit()
        {
            // Leaves the pushed pages in place and only forgets where the visit started.
            _navigationStack.ClearBookmark();
        }

        public bool IsOnDashboard()
        {
            return CurrentPage.UniqueId == PageSet.DashboardUniqueId;
        }

        public void OpenDashboard(bool isVisit)
        {
            if (!IsOnDashboard())
            {
                GotoPage(PageSet.Dashboard, isVisit);
            }
        }

        public void OpenKeyboard(bool isVisit)
        {
            if (!IsOnPageSetKeyboard)
            {
                GotoPage(PageSet.KeyboardPage, isVisit);
            }
        }

        public void GoHome()
        {
            var previousCurrentPage = CurrentPage;
            _navigationStack.Reset(_pageSet.ActiveHomePage);
            CurrentPageChanged(previousCurrentPage, true);
        }

        public bool IsOnPageSetHome { get; private set; }
        public bool IsOnPageSetKeyboard { get; private set; }

        public void GotoPage(Page page, bool visit)
        {
            // Going to the current page or to null does nothing, so no notification or access-time
            // update happens.
            if (CurrentPage == page || page == null)
            {
                return;
            }

            // A bookmark is set only when none exists, so nested visits all return to the point
            // where the first visit began.
            if (visit && !_navigationStack.HasBookmark)
            {
                _navigationStack.SetBookmark();
            }

            var previousCurrentPage = CurrentPage;
            _navigationStack.Push(page);
            CurrentPageChanged(previousCurrentPage, true);
        }

        public void GotoPageUniqueId(Guid pageUniqueId, bool visit)
        {
            var page = PageSet.LoadPage(pageUniqueId, false);
            GotoPage(page, visit);
        }

        public void GoBack()
        {
            //Go OUT of an Atlas Folder or Atlas Activity
            if (CanNavigateBack())
            {
                var previousCurrentPage = CurrentPage;
                _navigationStack.Pop();

                if (_pageSet.Mode != PageSetMode.VocabPlannerEdit)
                {
                    // Outside vocabulary-planner editing, back also skips past any AtlasActivity
                    // or AtlasFolder pages now on top.
                    while (CurrentPage?.PageType == PageType.AtlasActivity || CurrentPage?.PageType == PageType.AtlasFolder)
                    {
                        _navigationStack.Pop();
                    }
                }
                

                CurrentPageChanged(previousCurrentPage, true);
            }
        }

        public int GetPreviousPageId()
        {
            if (!CanNavigateBack())
            {
                // 0 stands for no previous page when the stack has a single entry.
                return 0;
            }

            return _navigationStack[1].Id;
        }

        public void RemovePage(Page page)
        {
            // The removed page is first moved off the screen by going back or home, so a current
            // page is still shown after it leaves the stack.
            if (page == CurrentPage)
            {
                if (CanNavigateBack())
                {
                    GoBack();
                }
                else
                {
                    GoHome();
                }
            }

            _navigationStack.Remove(page);
        }

        public void ReloadPage(Page oldPage)
        {
            var oldIndex = _navigationStack.IndexOf(oldPage);
            if (oldIndex < 0)
            {
                return;
            }
            
            var reloadingCurrent = (oldIndex == 0);

            // Replaces the entry in place; only the current page is loaded with the flag set,
            // marked visible and announced.
            _navigationStack[oldIndex] = _pageSet.LoadPage(oldPage.UniqueId, reloadingCurrent);

            if (reloadingCurrent)
            {
                CurrentPage.Visible = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage)));
            }
        }

        public void Dispose()
        {
            _homePageSubscription?.Dispose();
            _homePageSubscription = null;

            _keyboardPageSubscription?.Dispose();
            _keyboardPageSubscription = null;
        }

        public void Initialize(IPageSet ownerPageSet)
        {
            _pageSet = ownerPageSet;

            _navigationStack = new PageStack();
            // Starts the stack with the active home page as its only entry.
            _navigationStack.Push(_pageSet.ActiveHomePage);

            _homePageSubscription?.Dispose();
            _homePageSubscription = _pageSet.SafeWeakSubscribe<Page>(nameof(IPageSet.ActiveHomePage), OnHomePageChanged);
            _keyboardPageSubscription?.Dispose();
            _keyboardPageSubscription = _pageSet.SafeWeakSubscribe<Guid>(nameof(IPageSet.KeyboardPageId), OnKeyboardPageChanged);
            // No previous page and no access-time update at start-up, but flags and visibility are
            // still set and listeners notified.
            CurrentPageChanged(null, false);
        }

        void OnHomePageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateIsOnHomePage();
        }

        void OnKeyboardPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateIsOnKeyboardPage();
        }

        void UpdateIsOnHomePage()
        {
            // Home is matched by reference, while the keyboard is matched by UniqueId.
            IsOnPageSetHome = CurrentPage == PageSet.ActiveHomePage;
        }

        void UpdateIsOnKeyboardPage()
        {
            IsOnPageSetKeyboard = CurrentPage.UniqueId == PageSet.KeyboardPageId;
        }

        /// <summary>
        /// Returns early when the stack is empty, leaving flags unchanged and raising no event.
        /// </summary>
        void CurrentPageChanged(Page previousCurrentPage, bool updateAccessedAt)
        {
            var currentPage = CurrentPage;
            if (currentPage == null)
            {
                return;
            }
            
            if (updateAccessedAt)
            {
                currentPage.UpdateAccessedAt();
            }

            UpdatePageVisibilities(previousCurrentPage);

            UpdateIsOnHomePage();
            UpdateIsOnKeyboardPage();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage)));
        }

        void UpdatePageVisibilities(Page previousCurrentPage)
        {
            // Nothing toggles when the page did not change, so a reload of the same page keeps it
            // visible.
            if (previousCurrentPage == CurrentPage)
            {
                return;
            }

            var currentPage = CurrentPage;
            if (currentPage != null)
            {
                currentPage.Visible = true;
            }

            if (previousCurrentPage != null)
            {
                previousCurrentPage.Visible = false;
            }
        }
	}
}
