/*
 * Shows a feedback dialog that hands its settings view model to DataContextHandler and, once
 * loaded, moves keyboard focus to the email box.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings
{
	public sealed partial class SystemSettingsFeedbackDialogView : SnapDialog
	{
		public SystemSettingsFeedbackDialogView(SystemSettingsFeedbackDialogViewModel viewModel)
			: base("SnapContentDialogStyle")
		{
			// InitializeComponent must run first so that DataContextHandler exists before its
			// DataContext is set.
			InitializeComponent();
			DataContextHandler.DataContext = viewModel;
		}

		public SystemSettingsFeedbackDialogViewModel ViewModel => (SystemSettingsFeedbackDialogViewModel)DataContext;


		protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			base.OnLoaded(sender, routedEventArgs);
			// Runs after the base load handling, so focus goes to the email box only once the
			// dialog has loaded.
			EmailTextBox.SafeFocus(FocusState.Programmatic);
		}
	}
}
