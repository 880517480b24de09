/*
 * Code-behind for a view that passes two list selections to its view model: picking a package sets
 * the selected package, and picking a filter sets the package filter. Both handlers are attached
 * in the constructor and detached in Dispose. Each handler clears its list's selection afterwards,
 * so the lists act as one-shot pickers and not as lasting selections.
 */
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml.Controls;


namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser
{
	public sealed partial class NewUserWizardRestorePackagePickerView : DataContextControl
	{
		public NewUserWizardRestorePackagePickerView()
		{
			this.InitializeComponent();
			PackagePickerList.SelectionChanged += OnPackageSelected;
			FilterListView.SelectionChanged += OnFilterSelectionChanged;
		}

		public NewUserWizardRestorePackagePickerViewModel ViewModel
		{
			get => (NewUserWizardRestorePackagePickerViewModel)DataContextHandler.DataContext;
			set
			{
				DataContextHandler.DataContext = value;
				// Refreshes the compiled bindings so that they point at the newly assigned view
				// model.
				Bindings.Update();
			}
		}

		protected override void Dispose(bool disposing, bool unconventionalDispose = false)
		{
			if (disposing)
			{
				PackagePickerList.SelectionChanged -= OnPackageSelected;
				FilterListView.SelectionChanged -= OnFilterSelectionChanged;
			}
			base.Dispose(disposing, unconventionalDispose);
		}

		private void OnPackageSelected(object sender, SelectionChangedEventArgs e)
		{
			// Clearing the selection below raises this event again with no selected item, and this
			// check ends that second call.
			if (PackagePickerList.SelectedItem is not PackageInfoItem pkg)
			{
				return;
			}
			// Sets the package only when it differs from the current one, so reselecting the same
			// package leaves the view model alone.
			if (ViewModel.SelectedPackage == null || !ViewModel.SelectedPackage.Equals(pkg))
			{
				ViewModel.SelectedPackage = pkg;
			}
			
			//Prevent particular package selection after entire selection looses focus and regains focus again, pls refer 35111577
			PackagePickerList.SelectedIndex = -1;
		}

		private void OnFilterSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selected item of another type is ignored, but the list selection is still cleared.
			if (FilterListView.SelectedItem is EnumItem<RestorePackageFilter> filter)
			{
				ViewModel.PackageFilter = filter;
			}

			//Prevent particular package selection after entire selection looses focus and regains focus again, pls refer 35111577
			FilterListView.SelectedIndex = -1;
		}
	}
}
