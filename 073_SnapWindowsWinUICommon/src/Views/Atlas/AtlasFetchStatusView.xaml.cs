/*
 * Hosts the XAML layout for an Atlas fetch-status view model, which is attached through a data
 * context handler created in the constructor. The view keeps no bindings of its own, so disposal
 * only releases that handler.
 */
using System;
using Snap.Core.ViewModels.Atlas;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml;
using Snap.Windows.WinUI.Common.Common;
using System.Data.Common;
using Windows.UI.Popups;

namespace Snap.Windows.WinUI.Common.Views.Atlas
{
	public sealed partial class AtlasFetchStatusView : UserControl, IDataContextHandlerOwner, IDisposable
	{
		public AtlasFetchStatusView (AtlasFetchStatusViewModel viewModel)
		{
			this.InitializeComponent ();
			DataContextHandler = new DataContextHandler (this, viewModel);
		}

		public AtlasFetchStatusViewModel ViewModel => (AtlasFetchStatusViewModel) DataContext;
		
		#region IDataContextHandlerOwner implementation

		public DataContextHandler DataContextHandler { get; }

		/// <summary>
		/// Nothing is rebuilt when the data context changes, since this view holds no binding
		/// context.
		/// </summary>
		public void HandleNewDataContext ()
		{}

		#endregion

		#region IDisposable implementation/overrides and dtor

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool disposing)
		{
			if (!disposing)
				return;
			
			DataContextHandler?.Dispose ();
		}

		#endregion
	}
}
