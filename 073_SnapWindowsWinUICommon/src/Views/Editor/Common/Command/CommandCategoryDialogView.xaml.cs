using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
	/// <summary>
	/// A dialog that is used to show a list of available commands
	/// </summary>
	public sealed partial class CommandCategoryDialogView : SnapDialog
    {
		/// <summary>
		/// The view model the dialog is bound to
		/// </summary>
		public CommandCategoryDialogViewModel ViewModel => (CommandCategoryDialogViewModel)DataContext;

		/// <summary>
		/// Creates a new instance of CommandCategoryDialogView
		/// </summary>
		/// <param name="viewModel">The view model the dialog is bound to</param>
		public CommandCategoryDialogView(CommandCategoryDialogViewModel viewModel) 
			: base("SnapContentDialogStyle")
		{
			InitializeComponent();
            // Clicks fire only because the XAML sets IsItemClickEnabled; the handler reads
            // ViewModel at click time, after DataContext is set.
            CommandPickerItemList.ItemClick += OnItemClick;
			DataContext = viewModel;
		}

		/// <summary>
		/// Clean up managed resources
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CommandPickerItemList.ItemClick -= OnItemClick;
			}
			base.Dispose(disposing);
		}

        private void OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Direct cast: a null item reaches the check below, and any other type throws.
            var item = (CommandPickerItem)e.ClickedItem;
            if (item == null)
            {
                return;
            }
            ViewModel.SelectedItem = item;
        }
    }
}
