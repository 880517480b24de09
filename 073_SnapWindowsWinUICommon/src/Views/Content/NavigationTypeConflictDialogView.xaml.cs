/*
 * Wraps a NavigationTypeConflictDialogViewModel in a dialog: the constructor stores it as
 * DataContextHandler's data context, and ViewModel reads it back from there.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Core.ViewModels.Sync;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Runtime.CompilerServices;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class NavigationTypeConflictDialogView : SnapDialog
{
	public NavigationTypeConflictDialogView(NavigationTypeConflictDialogViewModel viewModel) : base(null)
	{
		InitializeComponent();

		DataContextHandler.DataContext = viewModel;
	}

	/// <summary>
	/// This is a direct cast, so a data context of any other type makes this getter throw
	/// InvalidCastException.
	/// </summary>
	public NavigationTypeConflictDialogViewModel ViewModel => (NavigationTypeConflictDialogViewModel)DataContextHandler.DataContext;
}
