/*
 * Shows an alert dialog: the constructor builds the XAML content under a named base style and
 * hands the alert view model to a named element for binding.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Common;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Snap.Windows.WinUI.Common.Views.Common
{
	public sealed partial class AlertDialogView : SnapDialog
	{
		public AlertDialogView(AlertDialogViewModel viewModel) : base("SnapContentDialogStyle")
		{
			// Must run first, because it creates the named element used on the next line.
			this.InitializeComponent();
			DataContextHandler.DataContext = viewModel;
		}

		/// <summary>
		/// The cast fails if DataContext holds another type.
		/// </summary>
		public AlertDialogViewModel ViewModel => (AlertDialogViewModel)DataContext;
	}
}
