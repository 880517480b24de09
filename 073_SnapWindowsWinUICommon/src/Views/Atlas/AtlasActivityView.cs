/*
 * Shows an Atlas activity as a Grid whose background and child views follow an
 * AtlasActivityViewModel through one-way bindings. A static binding description maps three view
 * properties to view model properties, and each new data context gets a fresh binding context over
 * it. When the player or fetch-status view model changes, the matching setter drops the old child
 * view and builds a new one from the new value. Dispose releases both child views, then the
 * binding context, then the data context handler.
 */
using System;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Atlas;
using Snap.Windows.WinUI.Common.Common;
using Microsoft.UI.Xaml.Media;
using WBrush = Microsoft.UI.Xaml.Media.Brush;
using WSolidColorBrush = Microsoft.UI.Xaml.Media.SolidColorBrush;

namespace Snap.Windows.WinUI.Common.Views.Atlas
{
	public class AtlasActivityView : Grid, IDataContextHandlerOwner, IDisposable
	{
		/// <summary>
		/// Shared by every instance, so the property mapping is built once per type rather than
		/// once per view.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<AtlasActivityView, AtlasActivityViewModel> BindingDescription;
		static AtlasActivityView()
		{
			var bindingDescription = new SimpleOneWayBindingDescription<AtlasActivityView, AtlasActivityViewModel>();
			bindingDescription.Add(v => v.BackgroundColor, vm => vm.BackgroundColor);
			bindingDescription.Add(v => v.PlayerViewModel, vm => vm.PlayerViewModel);
			bindingDescription.Add(v => v.FetchStatusViewModel, vm => vm.FetchStatusViewModel);
			
			BindingDescription = bindingDescription;
		}

		public AtlasActivityView (AtlasActivityViewModel viewModel)
		{
			DataContextHandler = new DataContextHandler (this, viewModel);
		}

		public AtlasActivityViewModel ViewModel => (AtlasActivityViewModel) DataContext;

		public BritezaColor BackgroundColor
		{
			// The getter reads the view model, not Background, so it reports the source color
			// rather than the brush currently painted.
			get => ViewModel?.BackgroundColor;
			set
			{
				Background = new WSolidColorBrush(value.ToWColor());
			}
		}
		

		private AtlasPlayerView _playerView;
		public AtlasPlayerViewModel PlayerViewModel
		{
			get => ViewModel?.PlayerViewModel;
			set
			{
				// The old child is removed from Children and disposed before a replacement is
				// made, so at most one player view exists; a null value leaves none.
				if(_playerView != null)
				{
					Children.Remove(_playerView);
					_playerView.Dispose();
					_playerView = null;
				}

				if(value == null)
				{
					return;
				}

				_playerView = new AtlasPlayerView(value);
				Children.Add(_playerView);
			}
		}
		
		private AtlasFetchStatusView _fetchStatusView;
		public AtlasFetchStatusViewModel FetchStatusViewModel
		{
			get => ViewModel?.FetchStatusViewModel;
			set
			{
				if(_fetchStatusView != null)
				{
					Children.Remove(_fetchStatusView);
					_fetchStatusView.Dispose();
					_fetchStatusView = null;
				}

				if(value == null)
				{
					return;
				}

				_fetchStatusView = new AtlasFetchStatusView(value);
				Children.Add(_fetchStatusView);
			}
		}

		#region IDataContextHandlerOwner implementation

		public DataContextHandler DataContextHandler { get; }

		public void HandleNewDataContext()
		{
			_bindingContext?.Dispose();
			// Any earlier binding context is disposed first, so only bindings to the current
			// ViewModel stay live.
			_bindingContext = new SimpleOneWayBindingContext<AtlasActivityView, AtlasActivityViewModel>(this, ViewModel, BindingDescription, true);
		}

		#endregion

		#region IDisposable implementation/overrides and dtor

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool disposing)
		{
			// When disposing is false, nothing is released.
			if (!disposing)
				return;

			if(_playerView != null)
			{
				Children.Remove(_playerView);
				_playerView.Dispose();
				_playerView = null;
			}

			if(_fetchStatusView != null)
			{
				Children.Remove(_fetchStatusView);
				_fetchStatusView.Dispose();
				_fetchStatusView = null;
			}
			
			
			_bindingContext?.Dispose ();
			_bindingContext = null;
			DataContextHandler?.Dispose ();
		}
		
		private SimpleOneWayBindingContext<AtlasActivityView, AtlasActivityViewModel> _bindingContext;
		#endregion
	}
}
