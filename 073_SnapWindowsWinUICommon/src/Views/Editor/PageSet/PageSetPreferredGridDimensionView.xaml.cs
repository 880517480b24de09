/*
 * Code-behind for a page that turns grid-view item clicks into calls of the view model's
 * add-preferred-dimension command. The click handler is attached in the constructor and detached
 * on dispose.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
	public sealed partial class PageSetPreferredGridDimensionView : ParentEditorPage
	{
		public PageSetPreferredGridDimensionView()
		{
			this.InitializeComponent();

			PreferredDimensionGridView.ItemClick += OnGhostGridDimClicked;
		}

		public PageSetPreferredGridDimensionViewModel ViewModel
		{
			get { return (PageSetPreferredGridDimensionViewModel)this.DataContext; }
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				PreferredDimensionGridView.ItemClick -= OnGhostGridDimClicked;
			}

			base.Dispose(disposing);
		}

		private void OnGhostGridDimClicked(object sender, ItemClickEventArgs e)
		{
			GridDimensionInfo dim = e.ClickedItem as GridDimensionInfo;
			if(dim == null)
			{
				return;
			}

			// Only items whose IsEmpty is true lead to an add; clicks on filled dimensions do
			// nothing.
			if(!dim.IsEmpty)
			{
				return;
			}

			// CanExecute is checked with null, while the clicked item is passed only to Execute.
			if(ViewModel.AddPreferredGridDimensionCommand.CanExecute(null))
			{
				ViewModel.AddPreferredGridDimensionCommand.Execute(dim);
			}
		}
	}
}
