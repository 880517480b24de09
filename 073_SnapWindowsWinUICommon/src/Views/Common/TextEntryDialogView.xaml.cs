/*
 * Dialog that shows a text box for a TextEntryDialogViewModel, which it sets as the data context
 * at construction and reads back through ViewModel. Whenever the text box gains focus, the caret
 * moves to the end of its text.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class TextEntryDialogView : SnapDialog, IFocusHandler
{
    public TextEntryDialogView(TextEntryDialogViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
        TextEntryTextBox.GotFocus += OnTextEntryTextBoxGotFocus;
    }

    /// <summary>
    /// The cast throws if the data context was replaced with a different type.
    /// </summary>
    public TextEntryDialogViewModel ViewModel => (TextEntryDialogViewModel)DataContextHandler.DataContext;

    public void HandleFocus(FocusState focusState)
    {
        TextEntryTextBox.SafeFocus(focusState);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        this.OnFocusHandlerLoaded(XamlRoot);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Removes the handler added in the constructor.
            TextEntryTextBox.GotFocus -= OnTextEntryTextBoxGotFocus;
        }
        base.Dispose(disposing);
    }

    private void OnTextEntryTextBoxGotFocus(object sender, RoutedEventArgs e)
    {
        // A zero-length selection starting at Text.Length puts the caret after the last character,
        // so text "abc" gives index 3 with nothing selected.
        TextEntryTextBox.Select(TextEntryTextBox.Text.Length, 0);
    }
}
