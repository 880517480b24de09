/*
 * Renders one print page as a WinUI control: a top bar with a title and page image, and a canvas
 * that hosts a PageSetView built from the view model's page set. The constructor sets
 * white-on-charcoal brushes and assigns the view model as data context. HandleNewDataContext then
 * creates a one-way binding that pushes the view model's PageSetViewModel into this view's setter,
 * which swaps the hosted PageSetView. UpdateFrames sizes the control and its parts from the page
 * set's layout rectangles, and Dispose releases the binding and the hosted view.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Printing;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Printing
{
	public sealed partial class SnapPrintPageView : DataContextControl
	{
		/// <summary>
		/// Horizontal gap in application-rect units, subtracted once per side when limiting the
		/// title width.
		/// </summary>
		private const float TitleMargin = 10;
		
		private static readonly global::Windows.UI.Color TextColor = BritezaColors.White.ToNativeColor();
		private static readonly global::Windows.UI.Color BackgroundColor = BritezaColors.Charcoal.ToNativeColor();

		/// <summary>
		/// Maps the view model's PageSetViewModel onto this view's property of the same name, so
		/// each change reaches the setter below.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<SnapPrintPageView, SnapPrintPageViewModel> BindingDescription
			= new()
			{
				{
					v => v.PageSetViewModel,
					vm => vm.PageSetViewModel
				}
			};

		private readonly ICompositionFactory _compositionFactory;
		private SimpleOneWayBindingContext<SnapPrintPageView, SnapPrintPageViewModel>? _bindingContext;
		private PageSetView? _pageSetView;

		public SnapPrintPageView(SnapPrintPageViewModel viewModel, ICompositionFactory compositionFactory)
		{
			InitializeComponent();

			_compositionFactory = compositionFactory;

			TextBrush = new SolidColorBrush(TextColor);
			BackgroundBrush = new SolidColorBrush(BackgroundColor);

			// _compositionFactory is assigned first because the bound PageSetViewModel setter
			// passes it to every new PageSetView.
			DataContextHandler.DataContext = viewModel;
		}

		public SnapPrintPageViewModel ViewModel => (SnapPrintPageViewModel)DataContextHandler.DataContext;

		public Brush TextBrush { get; }

		public Brush BackgroundBrush { get; }

		public PageSetViewModel? PageSetViewModel
		{
			// Reads back from the hosted view, so it is null whenever no PageSetView exists.
			get => _pageSetView?.ViewModel;
			set
			{
				// The old view is removed from the canvas and disposed before any replacement is
				// made, so at most one PageSetView is hosted. Assigning null just clears it.
				if (_pageSetView != null)
				{
					ContentCanvas.Children.Remove(_pageSetView);
					_pageSetView?.Dispose();
					_pageSetView = null;
				}

				if (value == null)
				{
					return;
				}

				_pageSetView = new PageSetView(value, _compositionFactory);
				ContentCanvas.Children.Add(_pageSetView);
			}
		}

		public void UpdateFrames()
		{
			// Does nothing until a page set is assigned, since every frame comes from its layout.
			if (_pageSetView == null)
			{
				return;
			}

			ISnapLayout layout = _pageSetView.ViewModel.SnapLayout;

			Width = layout.WindowRect.Width;
			Height = layout.WindowRect.Height;
			TopBar.SetFrame(layout.TopBarRect);
			// Runs after Width and Height are set because it measures this control's own width.
			SetTitleMaxWidth();

			_pageSetView.SetFrame(layout.PageSetRect);
		}

		private void SetTitleMaxWidth()
		{
			var parentWidth = this.ToApplicationRect().Width;
			var pageImageWidth = PageImage.ToApplicationRect().Width;
			// Example: a parent of 800 and an image of 100 give 800 - 20 - 100 = 680.
			var maxWidth = parentWidth - 2 * TitleMargin - pageImageWidth;
			// Skips non-positive widths and changes under one unit, so sub-unit jitter leaves
			// MaxWidth as it is.
			if (maxWidth > 0 && Math.Abs(maxWidth - TitleBox.MaxWidth) >= 1)
			{
				TitleBox.MaxWidth = maxWidth;
			}
		}

		public override void HandleNewDataContext()
		{
			base.HandleNewDataContext();

			// The previous binding is disposed before the new one is created, so only one binding
			// drives this view.
			_bindingContext?.Dispose();
			_bindingContext = null;

			_bindingContext = new SimpleOneWayBindingContext<SnapPrintPageView, SnapPrintPageViewModel>(this, ViewModel, BindingDescription, true);
		}

		protected override void Dispose(bool disposing, bool unconventionalDispose = false)
		{
			if (disposing)
			{
				_bindingContext?.Dispose();
				_bindingContext = null;
				// Passes the unconventional-dispose flag on to the child view.
				_pageSetView?.MaybeUnconventionalDispose(unconventionalDispose);
				_pageSetView = null;
			}

			base.Dispose(disposing, unconventionalDispose);
		}
	}
}
