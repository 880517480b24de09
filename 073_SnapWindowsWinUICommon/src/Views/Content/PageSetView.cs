/*
 * Lays out a message bar, a toolbar and a pages area as children of one panel, placing each at a
 * rectangle taken from the view model's SnapLayout. A static one-way binding description connects
 * five view model properties to this view's setters. Each setter for a child view model disposes
 * the previous child view and builds a new one, or leaves that slot empty on null.
 * HandleNewDataContext rebuilds the binding against whatever ViewModel currently is. Requests for
 * a new layout only invalidate the panel once its Loaded event has fired, and ArrangeOverride
 * clears the view model's LayoutPending flag after the children are placed.
 */
using System;
using Snap.Core.Common;
using MvvmCross.Base;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    /// <summary>
    /// View for a set of pages, including toolbar, message bar and pages view.
    /// </summary>
    public class PageSetView : Microsoft.UI.Xaml.Controls.Panel, IDataContextHandlerOwner, IUnconventionalDisposable
    {
        /// <summary>
        /// Pairs each view property with the view model property it mirrors; HandleNewDataContext
        /// builds a binding context from this description, and the setters below are the targets.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetView, PageSetViewModel> PageSetViewModelBindingDescription = new SimpleOneWayBindingDescription<PageSetView, PageSetViewModel>()
            .Add(v => v.MessageBarViewModel, vm => vm.MessageBarViewModel)
            .Add(v => v.ToolBarViewModel, vm => vm.ToolBarViewModel)
            .Add(v => v.ToolBarLocation, vm => vm.ToolBarLocation)
            .Add(v => v.PagesViewModel, vm => vm.PagesViewModel)
            .Add(v => v.LayoutPending, vm => vm.LayoutPending);

        /// <summary>
        /// Passed to every child view this panel creates, so children share the same composition
        /// source.
        /// </summary>
        private readonly ICompositionFactory _composition;
        /// <summary>
        /// Set by the Loaded handler and never cleared here; until it is true, PendLayout does
        /// nothing.
        /// </summary>
        private bool _hasLoaded;
        private bool _layoutPending;
        private MessageBarView _messageBarView;
        private SimpleOneWayBindingContext<PageSetView, PageSet> _pageSetBinding;
        private SimpleOneWayBindingContext<PageSetView, PageSetViewModel> _pageSetViewModelBinding;
        private PagesView _pagesView;
        private ToolbarLocation _toolBarLocation;
        private PageView _toolBarView;

        public PageSetView(PageSetViewModel viewModel, ICompositionFactory composition)
        {
            _composition = composition;
            DataContextHandler = new DataContextHandler(this, viewModel);
            // The Loaded handler is what enables PendLayout, and Dispose removes it again.
            this.Loaded += PageSetView_Loaded;
        }

        /// <summary>
        /// Null when no DataContext is set. The cast throws if DataContext holds any other type.
        /// </summary>
        public PageSetViewModel ViewModel => (PageSetViewModel)DataContext;

        public MessageBarViewModel MessageBarViewModel
        {
            // The getter reads the current view model, not the child view, so it reflects the view
            // model even while the child is being rebuilt.
            get { return ViewModel?.MessageBarViewModel; }
            set
            {
                // The old child is taken out of Children before disposal so the panel never
                // measures or arranges a disposed view.
                if (_messageBarView != null)
                {
                    Children.Remove(_messageBarView);
                    _messageBarView.Dispose();
                    _messageBarView = null;
                }
                // A null view model leaves the slot empty; MeasureOverride and ArrangeOverride
                // skip a missing child.
                if (value == null)
                {
                    return;
                }
                _messageBarView = new MessageBarView(value, _composition, null, null);
                Children.Add(_messageBarView);

                // Gives UI automation a fixed identifier for locating the message bar.
                AutomationProperties.SetAutomationId(_messageBarView, "anchor_message_bar");
            }
        }

        public ToolBarViewModel ToolBarViewModel
        {
            get { return ViewModel?.ToolBarViewModel; }
            set
            {
                if (_toolBarView != null)
                {
                    Children.Remove(_toolBarView);
                    _toolBarView.Dispose();
                    _toolBarView = null;
                }
                if (value == null)
                {
                    return;
                }
                // The toolbar is hosted in a PageView with no load time function and no loaded
                // callback, so the toolbar's grid is created with null for both.
                _toolBarView = new PageView(value, _composition, null, null);
                Children.Add(_toolBarView);

                AutomationProperties.SetAutomationId(_toolBarView, "anchor_tool_bar");
            }
        }

        public ToolbarLocation ToolBarLocation
        {
            get { return _toolBarLocation; }
            set
            {
                // Assigning the same value again does nothing.
                if (_toolBarLocation != value)
                {
                    var prev = _toolBarLocation;
                    _toolBarLocation = value;
                    // Relayout happens only when moving from one known location to another; a
                    // change from or to Unknown just stores the value.
                    if (prev != ToolbarLocation.Unknown && value != ToolbarLocation.Unknown)
                    {
                        PendLayout();
                    }
                }
            }
        }

        public PagesViewModel PagesViewModel
        {
            get { return ViewModel?.PagesViewModel; }
            set
            {
                if (_pagesView != null)
                {
                    Children.Remove(_pagesView);
                    _pagesView.Dispose();
                    _pagesView = null;
                }
                if (value == null)
                {
                    return;
                }
                _pagesView = new PagesView(value, _composition);
                Children.Add(_pagesView);

                AutomationProperties.SetAutomationId(_pagesView, "anchor_pages");
            }
        }

        public bool LayoutPending
        {
            get { return _layoutPending; }
            set
            {
                // False is only recorded; true requests a new measure and arrange pass, which runs
                // only after Loaded.
                _layoutPending = value;
                if (_layoutPending)
                {
                    PendLayout();
                }
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The old binding is disposed first, so the previous view model stops pushing values
            // into this view before the new one is attached.
            _pageSetViewModelBinding?.Dispose();
            _pageSetViewModelBinding = null;
            _pageSetViewModelBinding = new SimpleOneWayBindingContext<PageSetView, PageSetViewModel>(this, ViewModel, PageSetViewModelBindingDescription);
        }

        public void Dispose()
        {
            // Normal disposal passes false, so each child is handed false through
            // MaybeUnconventionalDispose; UnconventionalDispose below passes true instead.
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
                // Unsubscribing first keeps a late Loaded event from touching a disposed view.
                this.Loaded -= PageSetView_Loaded;
                _pageSetBinding?.Dispose();
                _pageSetBinding = null;
                _pageSetViewModelBinding?.Dispose();
                _pageSetViewModelBinding = null;
                // Each child is removed from Children before it is disposed, as in the setters,
                // and its field is cleared so a second Dispose skips it.
                if (_toolBarView != null)
                {
                    Children.Remove(_toolBarView);
                    _toolBarView.MaybeUnconventionalDispose(unconventionalDispose);
                    _toolBarView = null;
                }
                if (_messageBarView != null)
                {
                    Children.Remove(_messageBarView);
                    _messageBarView.MaybeUnconventionalDispose(unconventionalDispose);
                    _messageBarView = null;
                }
                if (_pagesView != null)
                {
                    Children.Remove(_pagesView);
                    _pagesView.MaybeUnconventionalDispose(unconventionalDispose);
                    _pagesView = null;
                }
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }

        protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
        {
            // Requires a non-null ViewModel. Each child is measured at the size of its own layout
            // rectangle rather than at availableSize, and the panel reports availableSize as its
            // desired size.
            ISnapLayout snapLayout = ViewModel.SnapLayout;
            var messageBarRect = snapLayout.MessageBarRect.ToWRect().FullExtent();
            var toolBarRect = snapLayout.ToolBarRect.ToWRect().FullExtent();
            var pagesViewRect = snapLayout.PagesViewRect.ToWRect().FullExtent();

            // Contains guards against a child whose field is set but which is no longer in
            // Children.
            if (_messageBarView != null && Children.Contains(_messageBarView))
            {
                _messageBarView.Measure(new global::Windows.Foundation.Size(messageBarRect.Width, messageBarRect.Height));
            }
            if (_toolBarView != null && Children.Contains(_toolBarView))
            {
                _toolBarView.Measure(new global::Windows.Foundation.Size(toolBarRect.Width, toolBarRect.Height));
            }
            if (_pagesView != null && Children.Contains(_pagesView))
            {
                _pagesView.Measure(new global::Windows.Foundation.Size(pagesViewRect.Width, pagesViewRect.Height));
            }
            return availableSize;
        }

        protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
        {
            ISnapLayout snapLayout = ViewModel.SnapLayout;
            // The top bar is not a child here; its bottom edge is the offset between the layout's
            // coordinates and this panel's origin.
            var topBarRect = snapLayout.TopBarRect.ToWRect().FullExtent();
            var messageBarRect = snapLayout.MessageBarRect.ToWRect().FullExtent();
            var toolBarRect = snapLayout.ToolBarRect.ToWRect().FullExtent();
            var pagesViewRect = snapLayout.PagesViewRect.ToWRect().FullExtent();

            if (_messageBarView != null && Children.Contains(_messageBarView))
            {
                // Shifting by the top bar's bottom converts layout coordinates into panel
                // coordinates. For example, with the top bar ending at 48 and the message bar
                // starting at 48, the message bar is arranged at y = 0.
                _messageBarView.Arrange(new global::Windows.Foundation.Rect(messageBarRect.Left, messageBarRect.Top - topBarRect.Bottom, messageBarRect.Width, messageBarRect.Height));
            }
            if (_toolBarView != null && Children.Contains(_toolBarView))
            {
                // Same shift for the toolbar; a toolbar starting at 60 below a top bar ending at
                // 48 lands at y = 12.
                _toolBarView.Arrange(new global::Windows.Foundation.Rect(toolBarRect.Left, toolBarRect.Top - topBarRect.Bottom, toolBarRect.Width, toolBarRect.Height));
            }
            if (_pagesView != null && Children.Contains(_pagesView))
            {
                _pagesView.Arrange(new global::Windows.Foundation.Rect(pagesViewRect.Left, pagesViewRect.Top - topBarRect.Bottom, pagesViewRect.Width, pagesViewRect.Height));
            }

            // Clearing the flag after arranging means the next time LayoutPending is set to true,
            // it again requests a pass.
            ViewModel.LayoutPending = false;
            return finalSize;
        }
        private void PendLayout()
        {
            // Before Loaded, invalidation is skipped; a layout pass runs anyway once the panel is
            // in the visual tree.
            if (!_hasLoaded)
            {
                return;
            }
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Called when the PageSetView instance has been loaded and is ready to be displayed on-screen.
        /// </summary>
        /// <param name="sender">Object that raised the event, in this case this PageSetView instance.</param>
        /// <param name="e">Event Argument containing information related to the event that was raised.</param>
        private void PageSetView_Loaded(object sender, RoutedEventArgs e)
        {
            // After this point, PendLayout invalidates measure and arrange.
            _hasLoaded = true;
        }
    }
}
