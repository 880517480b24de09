/*
 * Hosts three child views (a bar, a whiteboard canvas and a toolbar) inside named containers and
 * rebuilds each one when the matching view-model property on this view is set. A static binding
 * description pairs those three view properties with view-model properties of the same names, and
 * HandleNewDataContext builds a fresh binding context from it for each new data context. Each
 * setter disposes and removes the old child before creating a new one, and a null value leaves its
 * container empty. Dispose releases the binding context first, then the child views, then the data
 * context handler.
 */
using System;
using System.Linq.Expressions;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards
{
    public sealed partial class WhiteboardEditorView : IDisposable, IDataContextHandlerOwner
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance; each binding context
        /// created in HandleNewDataContext reads from it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<WhiteboardEditorView, WhiteboardEditorViewModel> _bindingDescription;
        private readonly ICompositionFactory _composition;
        /// <summary>
        /// Null until HandleNewDataContext first runs, and null again after Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<WhiteboardEditorView, WhiteboardEditorViewModel> _bindingContext;
        private WhiteboardCanvasView _currentWhiteboardView;
        private WhiteboardBarView _whiteboardBarView;
        private WhiteboardToolbarView _whiteboardToolbarView;

        static WhiteboardEditorView()
        {
            var bindingDescription = new SimpleOneWayBindingDescription<WhiteboardEditorView, WhiteboardEditorViewModel>();

            // Each Add pairs a property on this view with the view-model property it mirrors, so a
            // new mirrored property needs both a view property and a line here.
            bindingDescription.Add(v => v.WhiteboardBarViewModel, vm => vm.WhiteboardBarViewModel);
            bindingDescription.Add(v => v.CurrentWhiteboardCanvasViewModel, vm => vm.CurrentWhiteboardCanvasViewModel);
            bindingDescription.Add(v => v.WhiteboardToolbarViewModel, vm => vm.WhiteboardToolbarViewModel);


            _bindingDescription = bindingDescription;
        }

        public WhiteboardEditorView(WhiteboardEditorViewModel viewModel, ICompositionFactory composition)
        {
            // Runs before anything else because the setters and HandleNewDataContext use the
            // containers and MenuButton that it creates.
            InitializeComponent();

            _composition = composition;

            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// The cast throws InvalidCastException if DataContext holds another type, and yields null
        /// if DataContext is null.
        /// </summary>
        public WhiteboardEditorViewModel ViewModel => (WhiteboardEditorViewModel) DataContext;

        public WhiteboardBarViewModel WhiteboardBarViewModel
        {
            get
            {
                return (_whiteboardBarView?.ViewModel);
            }
            set
            {
                // The old child is always removed and disposed first, so assigning the same view
                // model twice still builds a new view.
                if (_whiteboardBarView != null)
                {
                    WhiteboardBarContainer.Children.Remove(_whiteboardBarView);
                    _whiteboardBarView?.Dispose();
                    _whiteboardBarView = null;
                }

                // If no value is set we are done
                if (value == null)
                {
                    return;
                }

                // Create new view
                _whiteboardBarView = new WhiteboardBarView(value);

                WhiteboardBarContainer.Children.Add(_whiteboardBarView);

            }
        }

        public WhiteboardCanvasViewModel CurrentWhiteboardCanvasViewModel
        {
            get
            {
                return (_currentWhiteboardView?.ViewModel);
            }
            set
            {
                if (_currentWhiteboardView != null)
                {
                    WhiteboardContainer.Children.Remove(_currentWhiteboardView);
                    _currentWhiteboardView?.Dispose();
                    _currentWhiteboardView = null;
                }

                // If no value is set we are done
                if (value == null)
                {
                    return;
                }

                // Create new view
                _currentWhiteboardView = new WhiteboardCanvasView(value, _composition);

                // Inserting at index 0 rather than appending keeps any other children already in
                // WhiteboardContainer after the canvas in the child order.
                WhiteboardContainer.Children.Insert(0, _currentWhiteboardView);

            }
        }

        public WhiteboardToolbarViewModel WhiteboardToolbarViewModel
        {
            get
            {
                return (_whiteboardToolbarView?.ViewModel);
            }
            set
            {
                if (_whiteboardToolbarView != null)
                {
                    WhiteboardToolbarContainer.Children.Remove(_whiteboardToolbarView);
                    _whiteboardToolbarView?.Dispose();
                    _whiteboardToolbarView = null;
                }

                // If no value is set we are done
                if (value == null)
                {
                    return;
                }

                // Create new view
                _whiteboardToolbarView = new WhiteboardToolbarView(value);

                WhiteboardToolbarContainer.Children.Add(_whiteboardToolbarView);

            }
        }

        public DataContextHandler DataContextHandler { get; }
        public void HandleNewDataContext()
        {
            // The previous binding context is disposed before the new one is built, so only one is
            // ever held at a time.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<WhiteboardEditorView, WhiteboardEditorViewModel>(
                this,
                ViewModel,
                _bindingDescription,
                true);

            // The menu button goes to the left edge in right-to-left layouts and to the right edge
            // otherwise.
            MenuButton.HorizontalAlignment = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ?
                HorizontalAlignment.Left : HorizontalAlignment.Right;

            // The lambda reads the button's rectangle each time it is called, so the view model
            // gets the button's position at call time rather than at binding time.
            ViewModel.GetMenuPosition = () => MenuButton.ToApplicationRect().Location;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; child views are disposed here but are not
        /// removed from their containers.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing) return;

            _bindingContext?.Dispose();
            _bindingContext = null;

            _whiteboardBarView?.Dispose();
            _whiteboardBarView = null;

            _currentWhiteboardView?.Dispose();
            _currentWhiteboardView = null;

            _whiteboardToolbarView?.Dispose();
            _whiteboardToolbarView = null;

            // Disposed last, after the binding context and all three child views have been
            // released.
            DataContextHandler?.Dispose();
        }

        #endregion
    }
}
