/*
 * Editor page for entering a single text value: it focuses the text box once loaded and passes
 * save-button clicks to the view model, detaching that handler when disposed.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class TextInputView : EditorPage
{
    public TextInputView()
    {
        InitializeComponent();
        SaveButton.Click += OnSaveButtonClicked;
    }

    /// <summary>
    /// Casting throws if DataContext holds another type.
    /// </summary>
    public TextInputViewModel ViewModel => (TextInputViewModel)DataContext;

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        ValueTextBox.SafeFocus(FocusState.Programmatic);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SaveButton.Click -= OnSaveButtonClicked;
        }

        base.Dispose(disposing);
    }

    private void OnSaveButtonClicked(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveValue();
    }
}
