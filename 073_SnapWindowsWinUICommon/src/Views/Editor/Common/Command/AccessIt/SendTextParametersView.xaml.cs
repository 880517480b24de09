/*
 * Code-behind for an editor page that reads its view model from DataContext and hands focus
 * requests to its text box once loaded.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt;

public sealed partial class SendTextParametersView : EditorPage, IFocusHandler
{
    public SendTextParametersView()
    {
        InitializeComponent();
        Loaded += MainView_Loaded;
    }

    /// <summary>
    /// The cast throws if DataContext holds another type, and yields null when it is null.
    /// </summary>
    public SendTextParametersViewModel ViewModel => (SendTextParametersViewModel)DataContext;

    public void HandleFocus(FocusState focusState)
    {
        // The null-conditional skips focusing when TextBox is null.
        TextBox?.SafeFocus(focusState);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Loaded -= MainView_Loaded;

        base.Dispose(disposing);
    }

    private void MainView_Loaded(object sender, RoutedEventArgs e)
    {
        this.OnFocusHandlerLoaded(XamlRoot);
    }
}
