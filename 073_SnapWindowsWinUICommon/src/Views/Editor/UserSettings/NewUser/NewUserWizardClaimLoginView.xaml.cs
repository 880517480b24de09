/*
 * Code-behind for a new-user wizard step that exposes its DataContext as a typed view model and
 * moves focus to the embedded login view once loaded.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardClaimLoginView
{
    public NewUserWizardClaimLoginView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cast throws if DataContext holds another type and yields null when DataContext is null.
    /// </summary>
    public NewUserWizardClaimLoginViewModel ViewModel => (NewUserWizardClaimLoginViewModel)DataContext;

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        // Focus is requested with the Programmatic state, which marks it as set by code rather
        // than by user input.
        LoginView.HandleFocus(FocusState.Programmatic);
    }
}
