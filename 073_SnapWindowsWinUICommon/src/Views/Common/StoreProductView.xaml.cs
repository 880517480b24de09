/*
 * Shows a store product's state by reading a StoreProductViewModel from DataContext and feeding
 * its ProductState into this control through a one-way binding context. HandleNewDataContext, the
 * IDataContextHandlerOwner member, swaps in a fresh binding context for the current view model.
 * Both disposal paths release the binding context first and then the DataContextHandler, with
 * UnconventionalDispose passing its flag on to the handler.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using System;
using SDK = Microsoft.UI;
using Text = Microsoft.UI.Text;
using Colors = Microsoft.UI.Colors;
using Controls = Microsoft.UI.Xaml.Controls;
using DrawingColor = System.Drawing.Color;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Store = Windows.Services.Store;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class StoreProductView : UserControl, 
        IDataContextHandlerOwner,
        IUnconventionalDisposable
    {
        /// <summary>
        /// Static, so every instance shares this one mapping from the view model's ProductState to
        /// the view's ProductState.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<StoreProductView, StoreProductViewModel> BindingDescription = new SimpleOneWayBindingDescription<StoreProductView, StoreProductViewModel>()
            // View ViewModel
            .Add(v => v.ProductState, vm => vm.ProductState)
            ;
        private SimpleOneWayBindingContext<StoreProductView, StoreProductViewModel> _bindingContext;

        /// <summary>
        /// No DataContextHandler is created here, so it stays null, which is why Dispose reaches it
        /// through a null-conditional call.
        /// </summary>
        public StoreProductView()
        {
            InitializeComponent();
        }

        public StoreProductView(StoreProductViewModel viewModel)
        {
            InitializeComponent();
            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        #region - StoreProductView ViewModel -

        /// <summary>
        /// Yields null when DataContext is null and throws InvalidCastException when it holds
        /// another type, so the ProductState getter fails in either case.
        /// </summary>
        public StoreProductViewModel ViewModel => (StoreProductViewModel)DataContext;

        #endregion

        #region - StoreProductView State -

        public StoreProductState ProductState
        {
            get => ViewModel.ProductState;
            // The value is never stored, and the getter reads the view model instead. The
            // binding's only effect is that the restore button accepts clicks solely while the
            // product is Available, and it stays visible otherwise.
            set =>  PurchaseButton.IsHitTestVisible = value == StoreProductState.Available;
        }

        #endregion

        #region - IDataContextHandlerOwner -

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The old context is disposed before the new one is built, so the previous view model
            // no longer pushes values into this view.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<StoreProductView, StoreProductViewModel>(this, ViewModel, BindingDescription, true);
            
        }
        #endregion


        #region - IUnconventionalDisposable/IDisposable -

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void UnconventionalDispose()
        {
            this.Dispose(true, unconventionalDispose: true);
        }

        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;

                // Runs after the binding context is gone, so no binding still refers to the
                // handler's view model while it is disposed.
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }

        #endregion
    }
}
