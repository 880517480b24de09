/*
 * Hosts a single GridView child that fills the whole panel and is rebuilt whenever the bound
 * GridViewModel changes. The page load time function and the loaded callback given to the
 * constructor are passed unchanged to every GridView it creates. Subclasses can change how the
 * grid is built by overriding FactoryGridView, and can rebind by overriding HandleNewDataContext.
 */
using System;
using Snap.Core.Common;
using MvvmCross.Base;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Windows.WinUI.Common.Views.Common;
using WinUIPanel = Microsoft.UI.Xaml.Controls.Panel;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    /// <summary>
    /// The PageView class provides a view of a page in a page set.
    /// </summary>
    public class PageView : WinUIPanel, IDataContextHandlerOwner, IUnconventionalDisposable
    {
        /// <summary>
        /// The only bound property is the grid view model; its changes go to the GridViewModel
        /// setter.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageView, PageViewModel> BindingDescription = new SimpleOneWayBindingDescription<PageView, PageViewModel>()
            .Add(v => v.GridViewModel, vm => vm.GridViewModel);

        private readonly ICompositionFactory _composition;
        /// <summary>
        /// Both callbacks may be null, as when PageSetView hosts the toolbar.
        /// </summary>
        private readonly Func<long> _pageLoadTimeFunc;
        private readonly Action _pageLoadedAction;
        private SimpleOneWayBindingContext<PageView, PageViewModel> _bindingContext;

        public PageView(PageViewModel viewModel, ICompositionFactory composition, Func<long> pageLoadTimeFunc, Action pageLoadedAction)
        {
            _composition = composition;
            _pageLoadedAction = pageLoadedAction;
            _pageLoadTimeFunc = pageLoadTimeFunc;
            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        public PageViewModel ViewModel => (PageViewModel)DataContext;

        public GridView GridView { get; private set; }

        public GridViewModel GridViewModel
        {
            get { return ViewModel?.GridViewModel; }
            set
            {
                // The old grid is removed from Children before disposal so layout never reaches a
                // disposed grid.
                if (GridView != null)
                {
                    Children.Remove(GridView);
                    GridView.Dispose();
                    GridView = null;
                }

                // A null view model leaves the page without a grid; measure and arrange then do
                // nothing.
                if (value == null)
                {
                    return;
                }

                // Creation goes through the virtual factory so a subclass can supply a different
                // GridView.
                GridView = FactoryGridView(value, _composition, _pageLoadTimeFunc, _pageLoadedAction);
                Children.Add(GridView);
            }
        }

        public void OnPageLoadedFromCache()
        {
            // Does nothing when no grid exists.
            GridView?.OnPageLoadedFromCache();
        }
        protected virtual GridView FactoryGridView(GridViewModel viewModel, ICompositionFactory composition, Func<long> pageLoadTimeFunc, Action pageLoadedAction)
        {
            return new GridView(viewModel, composition, pageLoadTimeFunc, pageLoadedAction);
        }

        public DataContextHandler DataContextHandler { get; }

        public virtual void HandleNewDataContext()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            // The previous binding is disposed before a new one is created against the current
            // ViewModel.
            _bindingContext = new SimpleOneWayBindingContext<PageView, PageViewModel>(this, ViewModel, BindingDescription);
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

        protected virtual void Dispose(bool disposing, bool unconventionalDispose)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
                // The grid is removed from Children before disposal and the field is cleared, so a
                // repeated Dispose skips it.
                if (GridView != null)
                {
                    Children.Remove(GridView);
                    GridView.Dispose();
                    GridView = null;
                }
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }

        protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
        {
            if (GridView != null && Children.Contains(GridView))
            {
                // The grid gets the full available size, and the panel claims that same size.
                GridView.Measure(availableSize);
            }
            return availableSize;
        }

        protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
        {
            if (GridView != null && Children.Contains(GridView))
            {
                // The grid is placed at the origin and stretched to the final size.
                GridView.Arrange(new global::Windows.Foundation.Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }
    }
}
