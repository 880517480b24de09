/*
 * Drives the guided tour. _pages fixes the order of steps, and GetPage builds each step's view
 * model once and caches it. Every move goes through the CurrentPage setter, which fires
 * OnNavigatingFrom, switches the page set mode a step needs, raises change notifications and fires
 * OnNavigatedTo. Forward navigation skips steps whose IsValid is false and exits past the last
 * one, back navigation never lands on Welcome, and exiting restores the mode captured at
 * construction before calling the owner's callback.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Base;
using MvvmCross.Commands;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughViewModel : SnapViewModelBase, IDisposable
    {
        /// <summary>
        /// Each value is also the index of its slot in _pageVmCache, so every value must stay below
        /// _pages.Length; the tour order comes from _pages, not from this order.
        /// </summary>
        public enum GuidedWalkthroughPageType
        {
            Welcome = 0,

            // Info screens
            ToolBar,
            Swipe,
            MessageBar,
            TopBar,
            TopBarSearch,
            TopBarSettings,
            ButtonEditing,
            ButtonDragDrop,
            SpeechDisabled,
            Pathways,
            Sync,
            SecondaryDisplay,
            TopBarVocabPlanner,
        }

        /// <summary>
        /// Stored in each GuidedWalkthroughPageInfo: New for the opening Welcome step, Forward and
        /// Back from the navigation methods.
        /// </summary>
        public enum NavigationType
        {
            New = 0,
            Back,
            Forward,
        }

        /// <summary>
        /// This fixes the tour order, which differs from the enum order. The cache is sized from
        /// this array's length but indexed by enum value, so 14 entries hold values 0 to 13.
        /// </summary>
        private readonly GuidedWalkthroughPageType[] _pages =
        {
            GuidedWalkthroughPageType.Welcome,
            GuidedWalkthroughPageType.ToolBar,
            GuidedWalkthroughPageType.Swipe,
            GuidedWalkthroughPageType.MessageBar,
            GuidedWalkthroughPageType.TopBar,
            GuidedWalkthroughPageType.TopBarSearch,
            GuidedWalkthroughPageType.SecondaryDisplay,
            GuidedWalkthroughPageType.TopBarVocabPlanner,
            GuidedWalkthroughPageType.Sync,
            GuidedWalkthroughPageType.SpeechDisabled,
            GuidedWalkthroughPageType.TopBarSettings,
            GuidedWalkthroughPageType.ButtonEditing,
            GuidedWalkthroughPageType.ButtonDragDrop,
            GuidedWalkthroughPageType.Pathways
        };

        /// <summary>
        /// Captured before CurrentPage is first set, so OnExit can undo mode switches made by steps
        /// such as the two Edit-mode button steps.
        /// </summary>
        private readonly PageSetMode _initialMode;
        private readonly Action _onExit;
        private readonly CommandDictionary _commands = new CommandDictionary();
        private GuidedWalkthroughPageInfo _currentPage;
        /// <summary>
        /// One slot per page type, null until GetPage first builds that step; Dispose sets it to
        /// null.
        /// </summary>
        private GuidedWalkthroughPageViewModel[] _pageVmCache;

        public GuidedWalkthroughViewModel(SnapViewModel snapViewModel, bool showWelcomeDialog, Action onExit = null)
        {
            _initialMode = snapViewModel.PageSetViewModel.PageSet.Mode;
            _pageVmCache = new GuidedWalkthroughPageViewModel[_pages.Length];
            _onExit = onExit;
            SnapViewModel = snapViewModel;
            // With the welcome dialog, Welcome is shown without an IsValid check. Otherwise
            // GoToNextPage starts at index 1, because the default CurrentPage has PageType
            // Welcome, which PageIndex finds at 0. If no step is valid, OnExit runs inside this
            // constructor.
            if (showWelcomeDialog)
            {
                CurrentPage = GetPage(_pages[0], NavigationType.New);
            }
            else
            {
                GoToNextPage();
            }

            // Only steps built so far are reached by this call.
            Localize();
        }

        /// <summary>
        /// A snapshot of one step. default(GuidedWalkthroughPageInfo) has no PageViewModel and
        /// serves as the no-page value, which IsValidPage reports as false.
        /// </summary>
        public struct GuidedWalkthroughPageInfo
        {
            public GuidedWalkthroughPageInfo(
                GuidedWalkthroughPageViewModel pageViewModel,
                GuidedWalkthroughPageType pageType,
                NavigationType navigationType,
                bool invokesModeChange = false)
            {
                PageViewModel = pageViewModel;
                PageType = pageType;
                NavigationType = navigationType;
                InvokesModeChange = invokesModeChange;
            }

            public GuidedWalkthroughPageViewModel PageViewModel { get; }

            public GuidedWalkthroughPageType PageType { get; }

            public NavigationType NavigationType { get; }

            /// <summary>
            /// Settable so the CurrentPage setter can flag the copy it stores when it switched the
            /// page set mode.
            /// </summary>
            public bool InvokesModeChange { get; set; }

            public bool IsValidPage => PageViewModel is { } && PageViewModel.IsValid();
        }

        public SnapViewModel SnapViewModel { get; }

        public IMvxCommand ExitCommand => _commands.Get(OnExit);

        /// <summary>
        /// Always executable, since GoToNextPage exits the tour when no later step is valid.
        /// </summary>
        public IMvxCommand NextPageCommand => _commands.Get(GoToNextPage, () => true);

        /// <summary>
        /// The can-execute check runs GetPreviousValidPage, which may build and cache step view
        /// models as a side effect.
        /// </summary>
        public IMvxCommand PreviousPageCommand => _commands.Get(GoToPreviousPage, () => GetPreviousValidPage().IsValidPage);

        public GuidedWalkthroughPageInfo CurrentPage
        {
            get
            {
                return _currentPage;
            }

            set
            {
                // Default struct equality compares every field, so assigning the same view model
                // with the same navigation type and flag does nothing, while a different
                // NavigationType counts as a change.
                if (EqualityComparer<GuidedWalkthroughPageInfo>.Default.Equals(_currentPage, value))
                {
                    return;
                }

                // Fire OnNavigatingFrom on the previous page if defined
                _currentPage.PageViewModel?.OnNavigatingFrom();

                // value is a copy, so setting InvokesModeChange on this local before the
                // assignment below is what puts the flag into _currentPage.
                var newPage = value;

                // Switch the page set mode when the new page requires it
                if (newPage.PageViewModel is { } && SnapViewModel.PageSet.Mode != newPage.PageViewModel.Mode)
                {
                    SnapViewModel.PageSet.Mode = newPage.PageViewModel.Mode;
                    newPage.InvokesModeChange = true;
                }

                _currentPage = newPage;
                // Previous's can-execute depends on PageIndex, so the command properties are
                // re-raised for bindings to query them again.
                RaisePropertyChanged(nameof(PageIndex));
                RaisePropertyChanged(nameof(NextPageCommand));
                RaisePropertyChanged(nameof(PreviousPageCommand));
                RaisePropertyChanged(nameof(CurrentPage));

                // Fire OnNavigatedTo on the new page if defined
                newPage.PageViewModel?.OnNavigatedTo();
            }
        }

        /// <summary>
        /// A linear search through _pages that returns -1 when the current type is not listed.
        /// </summary>
        private int PageIndex
        {
            get
            {
                for (var i = 0; i < _pages.Length; i++)
                {
                    if (CurrentPage.PageType == _pages[i])
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (_pageVmCache != null)
            {
                foreach (var pageVm in _pageVmCache)
                {
                    pageVm.DisposeIfDisposable();
                }

                _pageVmCache = null;
            }

            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            foreach (var page in _pageVmCache)
            {
                page?.Localize();
            }
        }

        private void GoToNextPage()
        {
            // Skip all inactive page views
            for (var index = PageIndex + 1; index < _pages.Length; index++)
            {
                var potentialNextPage = GetPage(_pages[index], NavigationType.Forward);
                if (potentialNextPage.IsValidPage)
                {
                    CurrentPage = potentialNextPage;
                    return;
                }
            }

            // Default to Exit if not valid page found
            OnExit();
        }

        private void GoToPreviousPage()
        {
            // This is called only through PreviousPageCommand, whose can-execute check requires a
            // valid result here.
            CurrentPage = GetPreviousValidPage();
        }

        private GuidedWalkthroughPageInfo GetPreviousValidPage()
        {
            // Skip all vacant page views
            for (var index = PageIndex - 1; index >= 0; index--)
            {
                var potentialPrevPage = GetPage(_pages[index], NavigationType.Back);
                if (potentialPrevPage.IsValidPage)
                {
                    // The welcome page is never a target of going back
                    return potentialPrevPage.PageType == GuidedWalkthroughPageType.Welcome ? default : potentialPrevPage;
                }
            }

            return default;
        }

        private void OnExit()
        {
            // Restore the page set mode change applied during the walkthrough
            SnapViewModel.PageSet.Mode = _initialMode;

            _onExit?.Invoke();
        }

        private GuidedWalkthroughPageInfo GetPage(GuidedWalkthroughPageType pageType, NavigationType navigationType)
        {
            // The step's view model is built only on first request and receives this owner; a type
            // with no case leaves the slot null, which makes the returned info invalid.
            if (_pageVmCache[(int)pageType] == null)
            {
                switch (pageType)
                {
                    case GuidedWalkthroughPageType.Welcome:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughWelcomeViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.ToolBar:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughToolbarViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.Swipe:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughSwipeViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.MessageBar:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughMessagebarViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.TopBar:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughTopbarViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.TopBarSearch:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughTopbarSearchViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.TopBarSettings:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughTopbarSettingsViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.ButtonEditing:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughButtonEditingViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.ButtonDragDrop:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughButtonDragDropViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.SpeechDisabled:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughSpeechDisabledViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.Sync:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughSyncViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.Pathways:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughPathwaysViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.SecondaryDisplay:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughSecondaryDisplayViewModel(this);
                        break;
                    case GuidedWalkthroughPageType.TopBarVocabPlanner:
                        _pageVmCache[(int)pageType] = new GuidedWalkthroughTopbarVocabPlannerViewModel(this);
                        break;
                }
            }

            // A fresh info struct is returned on every call with InvokesModeChange false, holding
            // the cached view model.
            return new GuidedWalkthroughPageInfo(_pageVmCache[(int)pageType], pageType, navigationType);
        }
    }
}
