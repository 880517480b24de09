/*
 * Shows one page at a time as its Content. It either reuses a page view held by a cache or creates
 * a new view based on the page type of the current page view model. On every switch it reports
 * Loading to the view model. A page's loaded callback later reports Visible through the dispatcher
 * at low priority. The outgoing view is handed to the cache if it is a PageView; otherwise it is
 * disposed. The timer cache keeps recently left PageViews until a DispatcherTimer fires, while the
 * print-mode cache keeps nothing. The view model checks for a cached view model through
 * TryGetCachedPageViewModelFunc, and each such check also restarts the load timer that grid pages
 * read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Windows.WinUI.Common.Views.Atlas;
using Snap.Windows.WinUI.Common.Views.Common;
using Page = Snap.Core.EntityModel.Page;
using WinUIPanel = Microsoft.UI.Xaml.Controls.Panel;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    /// <summary>
    /// Control to display pages in a Gibbon page set.
    /// </summary>
    public sealed class PagesView : UserControl, IDisposable, IDataContextHandlerOwner, IUnconventionalDisposable
    {
        /// <summary>
        /// Only the current page view model is bound; each change runs the CurrentPageViewModel
        /// setter, which swaps the displayed view.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PagesView, PagesViewModel> BindingDescription = new SimpleOneWayBindingDescription<PagesView, PagesViewModel>()
            .Add(v => v.CurrentPageViewModel, vm => vm.CurrentPageViewModel);

        private readonly ICompositionFactory _composition;
        private SimpleOneWayBindingContext<PagesView, PagesViewModel> _bindingContext;
        /// <summary>
        /// The view currently set as Content. It is disposed or cached once replaced.
        /// </summary>
        private UIElement _currentPageView;
        private IPageViewModel _currentPageViewModel;
        /// <summary>
        /// Started by TryLoadCachedPageViewModel and cleared once a page reports it has loaded;
        /// while null, GetPageLoadTime returns -1.
        /// </summary>
        private Stopwatch _pageLoadTimer;
        /// <summary>
        /// Replaced by a new cache each time PrintingMode changes.
        /// </summary>
        private IPageViewCache _pageViewCache;
        private bool _printMode;

        public PagesView(PagesViewModel viewModel, ICompositionFactory composition)
        {
            _composition = composition;
            _pageViewCache = new TimerPageViewCache();
            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        public PagesViewModel ViewModel => (PagesViewModel)DataContext;

        public IPageViewModel CurrentPageViewModel
        {
            get { return _currentPageViewModel; }
            set
            {
                // The cache is checked first; in the timer cache a hit also removes the view from
                // the cache, so this panel owns it again.
                var cachedPageView = _pageViewCache.TryGetPageView(value);

                var prevPageView = _currentPageView;
                if (cachedPageView != null)
                {
                    // The view model comes from the cached view, which in the timer cache is the
                    // same instance that was looked up.
                    _currentPageViewModel = cachedPageView.ViewModel;
                    _currentPageView = cachedPageView;
                }
                else
                {
                    _currentPageViewModel = value;
                    if (_currentPageViewModel != null)
                    {
                        var pageType = _currentPageViewModel.Page.PageType;
                        // Only grid pages get GetPageLoadTime. Atlas folder and activity pages get
                        // just the loaded callback.
                        if (pageType == PageType.Grid)
                        {
                            _currentPageView = new PageView(_currentPageViewModel as PageViewModel, _composition, GetPageLoadTime, OnPageLoaded);
                        }
                        else if (pageType == PageType.AtlasFolder)
                        {
                            _currentPageView = new AtlasLibraryFolderPageView(_currentPageViewModel as AtlasLibraryFolderPageViewModel, _composition, OnPageLoaded);
                        }
                        else if (pageType == PageType.AtlasActivity)
                        {
                            _currentPageView = new AtlasLibraryActivityPageView(_currentPageViewModel as AtlasLibraryActivityPageViewModel, OnPageLoaded);
                        }
                        else
                        {
                            // Any other page type throws before Loading is reported or Content
                            // changes.
                            throw new NotSupportedException($"{nameof(PagesView)} is unable to create page views of type {pageType}.");
                        }
                    }
                }
                // Loading is reported before the new content is shown. Visible follows later through
                // OnPageLoaded.
                ViewModel.NotifyPageUiStateChanged(PageUiState.Loading);
                Content = _currentPageView;

                if (cachedPageView != null)
                {
                    // The cached view never goes through creation again, so it is told explicitly
                    // that it came from the cache.
                    cachedPageView.OnPageLoadedFromCache();
                }

                if (prevPageView != null)
                {
                    var prevPageView2 = prevPageView as PageView;
                    // The extra type check keeps folder views out of the cache even if that type
                    // is a PageView.
                    if (prevPageView2 != null && (!(prevPageView is AtlasLibraryFolderPageView)))
                    {
                        // The timer cache keeps the view for possible reuse and starts its
                        // disposal countdown. The print-mode cache disposes the view at once.
                        _pageViewCache.AddPageToCache(prevPageView2);
                    }
                    else
                    {
                        // Ensure the previous page view is disposed and we do not leak memory.
                        prevPageView.DisposeIfDisposable();
                    }
                }
            }
        }

        public bool PrintingMode
        {
            get { return _printMode; }
            set
            {
                if (_printMode == value)
                {
                    return;
                }
                _printMode = value;
                // Switching modes disposes the old cache, and with it every view it still holds,
                // before the new kind of cache is created.
                _pageViewCache?.UnconventionalDispose();
                _pageViewCache = _printMode ? (IPageViewCache)new PrintModePageViewCache() : new TimerPageViewCache();
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // Gives the view model a way to ask this view's cache for a page's cached view model.
            ViewModel.TryGetCachedPageViewModelFunc = TryLoadCachedPageViewModel;
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<PagesView, PagesViewModel>(this, ViewModel, BindingDescription);
        }

        public void Dispose()
        {
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        public void UnconventionalDispose()
        {
            Dispose(true, true);
        }

        /// <summary>
        /// Called when a page has been loaded. Once the dispatcher gets to it at
        /// low priority, the page load timer is cleared and the page is reported as ready.
        /// </summary>
        private void OnPageLoaded()
        {
            // The work runs later on the UI thread, and ViewModel may be null by then, hence the
            // null check.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                _pageLoadTimer = null;
                ViewModel?.NotifyPageUiStateChanged(PageUiState.Visible);
            });
        }

        private void Dispose(bool disposing, bool unconventionalDispose)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
                // The current view is disposed unconventionally whenever it supports that,
                // whatever the flag; only the cache and the data context handler follow the flag.
                if (_currentPageView is IUnconventionalDisposable nuView)
                {
                    nuView.UnconventionalDispose();
                }
                else
                {
                    _currentPageView?.DisposeIfDisposable();
                }
                _pageViewCache?.MaybeUnconventionalDispose(unconventionalDispose);
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }

        private IPageViewModel TryLoadCachedPageViewModel(Page page)
        {
            // There is no callback for when a page is loaded from cache,
            // so this function is used as the first indication that
            // page load is starting from cache.
            _pageLoadTimer = Stopwatch.StartNew();
            return _pageViewCache.TryGetCachedPageViewModel(page);
        }

        private long GetPageLoadTime()
        {
            // -1 means no timing is in progress, either because no lookup has happened or because
            // a page has already reported loaded.
            return _pageLoadTimer?.ElapsedMilliseconds ?? -1;
        }

        /// <summary>
        /// The strategy the panel uses for keeping or discarding page views it has moved away from.
        /// </summary>
        private interface IPageViewCache : IUnconventionalDisposable
        {
            PageView TryGetPageView(IPageViewModel pageViewModel);
            IPageViewModel TryGetCachedPageViewModel(Page page);
            void AddPageToCache(PageView pageView);
        }

        private class TimerPageViewCache : IPageViewCache
        {
            /// <summary>
            /// A single timer covers the whole cache; when it fires, every cached view is disposed
            /// together.
            /// </summary>
            private readonly DispatcherTimer _disposeTimer;
            private readonly List<PageView> _temporaryPageCache;

            public TimerPageViewCache()
            {
                _temporaryPageCache = new List<PageView>();
                _disposeTimer = new DispatcherTimer();
                _disposeTimer.Tick += OnDisposeTimerTick;
                // The interval comes from the view model's threshold in seconds.
                _disposeTimer.Interval = TimeSpan.FromSeconds(PagesViewModel.TemporaryCacheClearThresholdInSeconds);
                // The timer stays idle until the first view is added.
                _disposeTimer.Stop();
            }

            public PageView TryGetPageView(IPageViewModel pageViewModel)
            {
                PageView result = null;
                if (pageViewModel != null)
                {
                    foreach (var cachedPageView in _temporaryPageCache)
                    {
                        // Matches by view model reference, so a different view model instance for
                        // the same page does not hit.
                        if (cachedPageView.ViewModel == pageViewModel)
                        {
                            result = cachedPageView;
                            break;
                        }
                    }
                    if (result != null)
                    {
                        // Removing the hit hands ownership back to the caller, so the tick will
                        // not dispose a view that is being shown.
                        _temporaryPageCache.Remove(result);
                    }
                }
                return result;
            }

            public IPageViewModel TryGetCachedPageViewModel(Page page)
            {
                foreach (var cachedPageView in _temporaryPageCache)
                {
                    // Unlike TryGetPageView, this matches on the page and leaves the view in the
                    // cache.
                    if (cachedPageView.ViewModel.Page == page)
                    {
                        return cachedPageView.ViewModel;
                    }
                }
                return null;
            }

            public void AddPageToCache(PageView pageView)
            {
                if (pageView != null)
                {
                    _temporaryPageCache.Add(pageView);
                    // Adding any view starts the countdown after which all cached views are
                    // disposed.
                    _disposeTimer.Start();
                }
            }

            public void Dispose()
            {
                Dispose(true, false);
                GC.SuppressFinalize(this);
            }

            public void UnconventionalDispose()
            {
                Dispose(true, true);
            }

            private void Dispose(bool disposing, bool unconventionalDispose)
            {
                if (disposing)
                {
                    // Stopping the timer first keeps a tick from running over views that are being
                    // disposed here.
                    _disposeTimer?.Stop();
                    foreach (var cachedPageViews in _temporaryPageCache)
                    {
                        cachedPageViews.MaybeUnconventionalDispose(unconventionalDispose);
                    }
                    _temporaryPageCache.Clear();
                }
            }

            /// <summary>
            /// Called when it's time to dispose cached page views.
            /// </summary>
            private void OnDisposeTimerTick(object sender, object o)
            {
                // Stopping makes each countdown fire only once; the next AddPageToCache starts it
                // again.
                _disposeTimer.Stop();
                while (_temporaryPageCache.Count > 0)
                {
                    // Views are disposed and removed one at a time from the front until the cache
                    // is empty.
                    _temporaryPageCache[0].Dispose();
                    _temporaryPageCache.RemoveAt(0);
                }
            }
        }

        private class PrintModePageViewCache : IPageViewCache
        {
            /// <summary>
            /// Print mode never reuses anything, so every page switch builds a fresh view.
            /// </summary>
            public IPageViewModel TryGetCachedPageViewModel(Page page)
            {
                return null;
            }

            public PageView TryGetPageView(IPageViewModel pageViewModel)
            {
                return null;
            }

            public void AddPageToCache(PageView pageView)
            {
                if (pageView != null)
                {
                    // With nothing cached, a view left behind is disposed immediately.
                    pageView.Dispose();
                }
            }

            /// <summary>
            /// Holds no views or timer, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }

            public void UnconventionalDispose()
            {
            }
        }
    }
}
