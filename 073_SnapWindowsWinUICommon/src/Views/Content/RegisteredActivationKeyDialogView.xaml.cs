/*
 * Content dialog for a RegisteredActivationKeyDialogViewModel, built on SnapDialog with the
 * "SnapContentDialogStyle" style. ViewModel casts the base DataContext to that type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class RegisteredActivationKeyDialogView : SnapDialog
{
	public RegisteredActivationKeyDialogViewModel ViewModel => (RegisteredActivationKeyDialogViewModel)base.DataContext;

	public RegisteredActivationKeyDialogView(RegisteredActivationKeyDialogViewModel viewModel)
		: base("SnapContentDialogStyle")
	{
		InitializeComponent();
		// Set after InitializeComponent, so the XAML-created controls already exist.
		base.DataContextHandler.DataContext = viewModel;
	}
}
