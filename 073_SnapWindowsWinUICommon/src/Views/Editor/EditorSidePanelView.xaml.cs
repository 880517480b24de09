namespace Snap.Windows.WinUI.Common.Views.Editor
{
    using MvvmCross.Commands;
    using Snap.Core.Common;
    using Snap.Core.ViewModels.Editor;
    using Utilities;
    using Microsoft.UI.Input;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation.Peers;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A panel view for the editor; contains the toolbar views.
    /// </summary>
    public sealed partial class EditorSidePanelView : IDataContextHandlerOwner, IDisposable
    {
        /// <summary>
        /// This copies the view model's chooser into VisibilityScopeScopeChooserViewModel, so each
        /// change runs that setter.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<EditorSidePanelView, EditorSidePanelViewModel>
            ViewModelBindingDescription
                = new SimpleOneWayBindingDescription<EditorSidePanelView, EditorSidePanelViewModel>
                {
                    {
                        v => v.VisibilityScopeScopeChooserViewModel,
                        vm => vm.VisibilityScopeChooserViewModel
                    }
                };

        private SimpleOneWayBindingContext<EditorSidePanelView, EditorSidePanelViewModel> _viewModelBindingContext;
        private MenuFlyout _visibilityScopeChooserView;
        private VisibilityScopeChooserViewModel _visibilityScopeChooserViewModel;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorSidePanelView"/> class.
        /// </summary>
        /// <param name="viewModel">The associated view model.</param>
        public EditorSidePanelView(EditorSidePanelViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContextHandler = new DataContextHandler(this, viewModel);
        }

        #endregion

        #region Properties

        #region ViewModel

        /// <summary>
        /// The cast throws if DataContext holds any other type, and yields null when it is unset.
        /// </summary>
        public EditorSidePanelViewModel ViewModel => (EditorSidePanelViewModel)this.DataContext;

        #endregion // ViewModel

        #region VisibilityScopeScopeChooserViewModel

        /// <summary>
        /// Gets or sets the visibility scope scope chooser view model.
        /// </summary>
        /// <value>
        /// The visibility scope scope chooser view model.
        /// </value>
        public VisibilityScopeChooserViewModel VisibilityScopeScopeChooserViewModel
        {
            get
            {
                return _visibilityScopeChooserViewModel;
            }
            set
            {
                // Re-setting the same instance returns early, so the menu is not rebuilt or
                // reopened.
                if (_visibilityScopeChooserViewModel == value)
                {
                    return;
                }

                // Any open menu is dropped before the new view model is stored. A null value
                // therefore just closes the menu.
                _visibilityScopeChooserView?.Hide();
                _visibilityScopeChooserView = null;

                _visibilityScopeChooserViewModel = value;

                if (_visibilityScopeChooserViewModel == null)
                {
                    return;
                }

                // The items are built in code, so each one is given the app's layout direction
                // explicitly.
                var flowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection
                            == UserInterfaceLayoutDirection.RightToLeft
                            ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

                _visibilityScopeChooserView = new MenuFlyout { Placement = FlyoutPlacementMode.Left };

                if (_visibilityScopeChooserView.Items != null)
                {
                    // IsChecked is read once, when the menu is built. Exactly one of the two scope
                    // items starts checked.
                    _visibilityScopeChooserView.Items.Add(
                        new VisibilityToggleMenuFlyoutItem
                        {
                            Text = _visibilityScopeChooserViewModel.GlobalVisibilityLabel,
                            Command = _visibilityScopeChooserViewModel.GlobalVisibilityCmd,
                            IsChecked = ViewModel.GlobalVisibilityChangeEnabled,
                            FlowDirection = flowDirection
                        });

                    _visibilityScopeChooserView.Items.Add(
                        new VisibilityToggleMenuFlyoutItem
                        {
                            Text = _visibilityScopeChooserViewModel.LocalVisibilityLabel,
                            Command = _visibilityScopeChooserViewModel.LocalVisibilityCmd,
                            IsChecked = !ViewModel.GlobalVisibilityChangeEnabled,
                            Image = _visibilityScopeChooserViewModel.LocalPinImage,
                            FlowDirection = flowDirection
                        });

                    // The separator keeps Cancel apart from the two scope choices.
                    _visibilityScopeChooserView.Items.Add(new MenuFlyoutSeparator());

                    _visibilityScopeChooserView.Items.Add(
                        new MenuFlyoutItem
                        {
                            Text = _visibilityScopeChooserViewModel.CancelLabel,
                            Command = _visibilityScopeChooserViewModel.CancelCmd,
                            FlowDirection = flowDirection
                        });
                }

                // Closed fires on light dismiss and also after any item's command has run, so
                // CancelCmd runs every time the menu closes, including after a scope was chosen.
                _visibilityScopeChooserView.Closed += (sender, o) => _visibilityScopeChooserViewModel?.CancelCmd?.Execute(null);
                // The menu opens as soon as a non-null view model arrives, anchored to the
                // visibility button.
                _visibilityScopeChooserView.ShowAt(ToggleVisibilityButton);
            }
        }

        #endregion // VisibilityScopeScopeChooserViewModel

        #region DataContextHandler

        /// <summary>
        /// Gets the data context handler.
        /// </summary>
        /// <value>
        /// The data context handler.
        /// </value>
        public DataContextHandler DataContextHandler { get; }

        #endregion // DataContextHandler

        #endregion // Properties

        #region Methods

        #region HandleNewDataContext

        /// <summary>
        /// Handles the new data context.
        /// </summary>
        public void HandleNewDataContext()
        {
            // The old binding is disposed first, so the previous view model stops driving this
            // view before the new one is bound.
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;

            _viewModelBindingContext
                = new SimpleOneWayBindingContext<EditorSidePanelView, EditorSidePanelViewModel>(
                    this,
                    this.ViewModel,
                    ViewModelBindingDescription,
                    true);
        }

        #endregion // HandleNewDataContext

        #region Disposing

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Disposing

        #region HitTest

        /// <summary>
        /// Determines whether [is currently hit] [the specified sender].
        /// </summary>
        /// <param name="e">
        /// The PointerRoutedEventArgs.
        /// </param>
        /// <returns>true or false.</returns>
        public bool HitTest(PointerRoutedEventArgs e)
        {
            /*
             * Workaround for hit test issue on WinUI
             * (Microsoft says that this is by design):
             * https://github.com/microsoft/microsoft-ui-xaml/issues/2545#issuecomment-678880144
             * 
             * This code checks if the given event has occurred in any of the visual child 
             * elements of this WinUI view.
             */

            // Get the position of the original event
            var position = e.GetCurrentPoint(this).Position;

            // Loop through the panel's children
            for (int i = VisualTreeHelper.GetChildrenCount(this)- 1; i >= 0; i--)
            {
                // Ensure that only visible child elements of type FrameworkElement are considered
                if (
                    VisualTreeHelper.GetChild(this, i) is FrameworkElement childElement
                    && 
                    childElement.IsHitTestVisible
                    &&
                    childElement.Visibility != Visibility.Collapsed)
                {
                    // Transform the original event position relative to the child element
                    var transformedPosition = TransformToVisual(childElement).TransformPoint(position);

                    // The test is inclusive on all edges. For a child 48 wide, X from 0 through 48
                    // counts as a hit. Only direct children are checked, and the root holds only
                    // MainGrid. So in practice the whole MainGrid rectangle counts, including gaps
                    // and faded buttons.
                    if (transformedPosition.X >= 0 && transformedPosition.Y >= 0
                        && transformedPosition.X <= childElement.ActualWidth
                        && transformedPosition.Y <= childElement.ActualHeight)
                    {
                        return true;
                    }
                }
            }

            // False is also returned when no child is visible or the point lies outside every
            // child.
            return false;
        }

        #endregion // HitTest

        /// <summary>
        /// Releases the bindings and the data context handler.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Nothing is released on the finalizer path. Everything freed here is a managed
            // object.
            if (disposing)
            {
                _viewModelBindingContext?.Dispose();
                _viewModelBindingContext = null;

                // The data context handler is released after the binding that reads through it.
                this.DataContextHandler?.Dispose();
            }
        }

        #endregion
    }
}
