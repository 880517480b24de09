/*
 * Login dialog whose password box gets two extra behaviours: releasing a pointer on it asks for
 * the on-screen keyboard, and key releases go to a helper that can run the view model's
 * ActionCommand on Enter. The constructor attaches both handlers and Dispose detaches them.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

using Snap.Core.Utilities;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public sealed partial class WelderiaMovAccountLoginDialogView : SnapDialog
{
    /// <summary>
    /// Kept in a field so RemoveHandler in Dispose gets the same delegate that AddHandler
    /// registered.
    /// </summary>
    private readonly PointerEventHandler _passwordBoxPointerReleasedHandler;

    public WelderiaMovAccountLoginDialogView(WelderiaMovAccountLoginDialogViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();

        _passwordBoxPointerReleasedHandler = OnPasswordBoxPointerReleased;

        PasswordBox.KeyUp += OnPasswordTextBoxKeyUp;
        // Passing true delivers pointer releases even after the password box has marked them
        // handled.
        PasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler,
            true);

        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// The cast relies on the constructor having put the view model into this DataContext.
    /// </summary>
    public WelderiaMovAccountLoginDialogViewModel ViewModel => (WelderiaMovAccountLoginDialogViewModel)DataContextHandler.DataContext;

    protected override void Dispose(bool disposing)
    {
        PasswordBox.KeyUp -= OnPasswordTextBoxKeyUp;
        PasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);

        base.Dispose(disposing);
    }

    private void OnPasswordBoxPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // The returned task is not awaited, so the handler returns at once.
        TextControlHelper.TryShowInputPaneAsync(sender as FrameworkElement, 750).FireAndForget();
    }

    private void OnPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs args)
    {
        TextControlHelper.HandleEnterKey(sender, args, ViewModel.ActionCommand, EnterKeyBehavior.HideOsk);
    }
}
