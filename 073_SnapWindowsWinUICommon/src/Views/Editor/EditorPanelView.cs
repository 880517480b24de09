/*
 * Hosts an editor panel in a WinUI grid. The view model arrives through a data-context handler,
 * and a one-way binding copies its EditorViewModel into this view, which swaps the hosted editor
 * control on each change. Pointer press, move and release on MainPanel drive a header drag through
 * the view model's commands. Horizontal scrolling is suspended while the drag runs and restored
 * afterwards. Clicking a mode item scrolls to the left edge and expands a collapsed panel. Dispose
 * unhooks these handlers and releases the binding, the hosted editor control and the handler.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Base;
using MvvmCross.Commands;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Editor;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor
{
    public sealed partial class EditorPanelView : Grid, IDisposable, IDataContextHandlerOwner
    {
        /// <summary>
        /// Maps the view model's EditorViewModel onto this view's EditorViewModel property, so each
        /// pushed value runs that setter and rebuilds the hosted editor control.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<EditorPanelView, EditorPanelViewModel>
            ViewModelBindingDescription =
                new SimpleOneWayBindingDescription<EditorPanelView, EditorPanelViewModel>
                {
                    { view => view.EditorViewModel, vm => vm.EditorViewModel }
                };

        private UserControl _editorView;
        private IEditorViewModel _editorViewModel;

        /// <summary>
        /// Scroll settings saved on pointer press and written back on release; they hold meaningful
        /// values only between those two events.
        /// </summary>
        private ScrollMode _preDragHorizontalScrollMode;
        private ScrollBarVisibility _preDragHorizontalScrollVisibility;
        private SimpleOneWayBindingContext<EditorPanelView, EditorPanelViewModel> _viewModelBindingContext;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel"></param>
        public EditorPanelView(EditorPanelViewModel viewModel)
        {
            InitializeComponent();

            MainPanel.PointerPressed += MainPanel_OnPointerPressed;
            MainPanel.PointerMoved += MainPanel_OnPointerMoved;
            MainPanel.PointerReleased += MainPanel_OnPointerReleased;
            ModeListView.ItemClick += ModeListView_OnItemClick;

            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        public EditorPanelViewModel ViewModel => (EditorPanelViewModel)DataContext;

        public IEditorViewModel EditorViewModel
        {
            get => _editorViewModel;
            set
            {
                _editorViewModel = value;
                // The helper's returned control is kept so Dispose can dispose it later.
                _editorView = PanelLoadingViewHelper.ChangeEditorViewBasedOnViewModel(_editorViewModel,
                    EditorContainerView);
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The previous binding is disposed before a new one is built, so only the current view
            // model keeps feeding EditorViewModel.
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;
            _viewModelBindingContext = new SimpleOneWayBindingContext<EditorPanelView, EditorPanelViewModel>(this,
                ViewModel, ViewModelBindingDescription, true);
        }

        #region IDisposable

        /// <summary>
        /// Call during page disposal to stop object listener
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                MainPanel.PointerPressed -= MainPanel_OnPointerPressed;
                MainPanel.PointerMoved -= MainPanel_OnPointerMoved;
                MainPanel.PointerReleased -= MainPanel_OnPointerReleased;
                ModeListView.ItemClick -= ModeListView_OnItemClick;

                _viewModelBindingContext?.Dispose();
                _viewModelBindingContext = null;

                _editorView?.DisposeIfDisposable();
                _editorView = null;

                DataContextHandler?.Dispose();
            }
        }

        #endregion

        #region Event Handlers

        private void MainPanel_OnPointerPressed(object sender, PointerRoutedEventArgs args)
        {
            // A collapsed panel starts no drag: the event stays unhandled and the scroll settings
            // are left as they are.
            if (ViewModel.Collapsed)
            {
                return;
            }

            args.Handled = true;

            // Capture keeps move and release events coming to MainPanel even after the pointer
            // leaves it. Positions are taken relative to the window, not the panel.
            MainPanel.CapturePointer(args.Pointer);
            ViewModel?.PanelHeaderDidStartDragging?.Execute(
                args.GetCurrentPoint(null).Position.ToBritezaPoint());

            _preDragHorizontalScrollMode = MainPanelScrollView.HorizontalScrollMode;
            _preDragHorizontalScrollVisibility = MainPanelScrollView.HorizontalScrollBarVisibility;
            // Cancelling the manipulation in progress stops the scroll viewer from panning with
            // the same gesture. Horizontal scrolling is then turned off for the rest of the drag.
            MainPanelScrollView.CancelDirectManipulations();
            MainPanelScrollView.HorizontalScrollMode = ScrollMode.Disabled;
            MainPanelScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void MainPanel_OnPointerMoved(object sender, PointerRoutedEventArgs args)
        {
            // Moves are forwarded only while the view model reports a header drag, so ordinary
            // pointer movement passes through unhandled.
            if (!ViewModel.IsPanelHeaderDragging)
                return;

            args.Handled = true;
            ViewModel?.PanelHeaderDidContinueDragging?.Execute(
                args.GetCurrentPoint(null).Position.ToBritezaPoint());
        }

        private void MainPanel_OnPointerReleased(object sender, PointerRoutedEventArgs args)
        {
            if (!ViewModel.IsPanelHeaderDragging)
                return;

            args.Handled = true;

            MainPanel.ReleasePointerCaptures();
            ViewModel?.PanelHeaderDidEndDragging?.Execute();

            // Puts back the scroll mode and bar visibility saved at press time.
            MainPanelScrollView.HorizontalScrollMode = _preDragHorizontalScrollMode;
            MainPanelScrollView.HorizontalScrollBarVisibility = _preDragHorizontalScrollVisibility;
        }

        private void ModeListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Jumps to horizontal offset 0 with no animation. The null arguments leave the
            // vertical offset and the zoom unchanged.
            MainPanelScrollView.ChangeView(0, null, null, true);

            if (ViewModel.Collapsed)
            {
                ViewModel.ToggleCollapsedCommand.Execute();
            }
        }
        #endregion
    }
}
