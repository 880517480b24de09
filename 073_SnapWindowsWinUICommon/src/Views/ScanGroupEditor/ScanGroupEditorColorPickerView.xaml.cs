/*
 * Shows a grid of colors and marks the one equal to the view model's value with a visible
 * highlight ellipse. Clicking a color writes it to the view model's Value, and a one-way binding
 * feeds Value back into SelectedColor, whose setter moves the highlight. Grid containers can be
 * recycled, so the highlight is recomputed whenever a container gets new content and once on load.
 * Dispose unhooks the event handlers and releases the binding and the data-context handler.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor
{
	public sealed partial class ScanGroupEditorColorPickerView : Grid, IDataContextHandlerOwner, IDisposable
	{
		private static readonly SimpleOneWayBindingDescription<ScanGroupEditorColorPickerView, ScanGroupEditorColorPickerViewModel>
			BindingDescription;

		private SimpleOneWayBindingContext<ScanGroupEditorColorPickerView, ScanGroupEditorColorPickerViewModel> _bindingContext;
		private BritezaColor _selectedColor;

		static ScanGroupEditorColorPickerView()
		{
			BindingDescription = new SimpleOneWayBindingDescription<ScanGroupEditorColorPickerView, ScanGroupEditorColorPickerViewModel>();
			// The static description is shared by every instance and maps the view model's Value
			// onto SelectedColor.
			BindingDescription.Add(v => v.SelectedColor, vm => vm.Value);
		}

		public ScanGroupEditorColorPickerView(ScanGroupEditorColorPickerViewModel viewModel)
		{
			this.InitializeComponent();

			this.Loaded += OnLoaded;

			ColorGridView.ContainerContentChanging += OnContainerContentChanging;
			ColorGridView.ItemClick += OnColorClicked;

			DataContextHandler = new DataContextHandler(this, viewModel);
		}

		public ScanGroupEditorColorPickerViewModel ViewModel => (ScanGroupEditorColorPickerViewModel)DataContext;

		public BritezaColor SelectedColor
		{
			get => _selectedColor;
			set
			{
				// Hides the old color's highlight before storing the new one; a null color or an
				// unrealized container gives null, which HighlightItem ignores.
				HighlightItem(FindItemByColor(_selectedColor), false);

				_selectedColor = value;

				HighlightItem(FindItemByColor(_selectedColor));
			}
		}

		public DataContextHandler DataContextHandler { get; }

		public void HandleNewDataContext()
		{
			// Drops the binding to the previous view model so only the current one feeds
			// SelectedColor.
			_bindingContext?.Dispose();
			_bindingContext = null;

			_bindingContext = new SimpleOneWayBindingContext<ScanGroupEditorColorPickerView, ScanGroupEditorColorPickerViewModel>(this,
				ViewModel, BindingDescription, true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing) return;

			this.Loaded -= OnLoaded;

			ColorGridView.ContainerContentChanging -= OnContainerContentChanging;
			ColorGridView.ItemClick -= OnColorClicked;

			_bindingContext?.Dispose();
			_bindingContext = null;
			DataContextHandler?.Dispose();
		}

		private void OnColorClicked(object sender, ItemClickEventArgs e)
		{
			// The highlight is not changed here; it follows only when the binding copies Value
			// back into SelectedColor.
			if (!(e.ClickedItem is BritezaColor color)) return;

			ViewModel.Value = color;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			HighlightItem(FindItemByColor(_selectedColor));
		}

		private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
		{
			if (!(args.ItemContainer is GridViewItem gridItem)) return;

			// Colors match by ARGB value rather than by reference, as in FindItemByColor.
			bool isHighlighted = args.Item is BritezaColor color && _selectedColor != null && color.ARGB == _selectedColor.ARGB;

			HighlightItem(gridItem, isHighlighted);
		}

		private static void HighlightItem(DependencyObject gridItem, bool highlight = true)
		{
			// Does nothing unless the container holds an Ellipse named HighlightElement.
			if (!(gridItem?.FindChild("HighlightElement") is Ellipse highlightElement)) return;

			highlightElement.Visibility = highlight ? Visibility.Visible : Visibility.Collapsed;
		}

		private GridViewItem FindItemByColor(BritezaColor color)
		{
			if (ColorGridView.Items == null || color == null) return null;

			int index = 0;

			// The running index maps the first ARGB match to its container, which is null if that
			// item has no realized container.
			foreach (BritezaColor item in ColorGridView.Items)
			{
				if (item.ARGB == color.ARGB)
				{
					return ColorGridView.ContainerFromIndex(index) as GridViewItem;
				}

				index++;
			}

			return null;
		}
	}
}
