/*
 * A user control for symbol filtering that receives its SymbolFilterViewModel through a
 * DataContextHandler created in the constructor. ViewModel casts DataContext back to that type.
 * HandleNewDataContext does nothing, so a changed data context triggers no extra work here.
 * Dispose releases the handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Symbols;
using Snap.Windows.WinUI.Common.Converters;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.Editor.Symbols
{
    public sealed partial class SymbolFilterView : UserControl, IDisposable, IDataContextHandlerOwner
    {
        public SymbolFilterView(SymbolFilterViewModel viewModel)
        {
            InitializeComponent();
            // The handler is given this control and the view model.
            DataContextHandler = new(this, viewModel);
        }

        #region Public Members
        public SymbolFilterViewModel ViewModel => (SymbolFilterViewModel)DataContext;
        #endregion Public Members

        //--------------------------------------------------------------
        #region IDataContextHandlerOwner Members

        public DataContextHandler DataContextHandler { get; }

        /// <summary>
        /// Empty, so nothing in this control reacts when the handler reports a new data context.
        /// </summary>
        public void HandleNewDataContext()
        {

        }

        #endregion //IDataContextHandlerOwner Members

        //--------------------------------------------------------------
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the handler.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            DataContextHandler?.Dispose();
        }
        #endregion //IDisposable Members
    }
}
