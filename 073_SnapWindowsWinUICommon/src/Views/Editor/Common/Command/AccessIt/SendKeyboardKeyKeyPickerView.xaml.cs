/*
 * Lets the user pick a keyboard key: choosing a row in the item list copies it into the view
 * model's SelectedItem, then both lists clear their own selection so no row stays highlighted.
 * Handlers are attached after InitializeComponent creates the lists and detached on disposal.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt;

using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class SendKeyboardKeyKeyPickerView : EditorPage
{
    public SendKeyboardKeyKeyPickerView()
    {
        this.InitializeComponent();
        this.ItemsListView.SelectionChanged += this.ItemsListViewSelectionChanged;
        this.HeaderListView.SelectionChanged += this.HeaderListViewSelectionChanged;
    }

    /// <summary>
    /// The hard cast throws if the DataContext is not this view model type.
    /// </summary>
    public new SendKeyboardKeyKeyPickerViewModel ViewModel => (SendKeyboardKeyKeyPickerViewModel)this.DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ItemsListView.SelectionChanged -= this.ItemsListViewSelectionChanged;
            this.HeaderListView.SelectionChanged -= this.HeaderListViewSelectionChanged;
        }

        base.Dispose(disposing);
    }

    private void ItemsListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        if (this.ItemsListView.SelectedItem is SendKeyboardKeyItem item)
        {
            this.ViewModel.SelectedItem = item;
        }

        // Clearing the selection raises SelectionChanged again with no selected item; the type
        // test skips that call, so the view model keeps the chosen key.
        this.ItemsListView.SelectedIndex = -1;
    }

    private void HeaderListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        this.HeaderListView.SelectedIndex = -1;
    }
}
