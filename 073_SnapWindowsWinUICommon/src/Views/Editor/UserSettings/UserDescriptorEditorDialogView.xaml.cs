/*
 * Dialog view for entering a user's name, built from a view model passed to its constructor; once
 * loaded, it moves keyboard focus to the name text box.
 */
using Microsoft.UI.Xaml.Markup;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Snap.Windows.WinUI.Common.Views;
using Snap.Core.ViewModels.Editor.UserSettings;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

/// <summary>
///     Dialog for entering or changing a user's name.
/// </summary>
public sealed partial class UserDescriptorEditorDialogView : SnapDialog
{
    public UserDescriptorEditorDialogView(UserDescriptorEditorDialogViewModel viewModel) : base(
        "SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// Reads the dialog's own DataContext with a hard cast, so any value of another type throws
    /// InvalidCastException.
    /// </summary>
    public UserDescriptorEditorDialogViewModel ViewModel =>
        (UserDescriptorEditorDialogViewModel)DataContext;

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        base.OnLoaded(sender, routedEventArgs);
        // Runs after the base load handling, so typing goes straight into the name box when the
        // dialog opens.
        NameTextBox.SafeFocus(FocusState.Programmatic);
    }
}
