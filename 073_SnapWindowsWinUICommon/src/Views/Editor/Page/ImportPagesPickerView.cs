/*
 * Turns each pick in the page list into a call to the view model's Select, then clears the
 * selection so the list acts like one-shot buttons.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

using Microsoft.UI.Xaml.Controls;
using Core.ViewModels.Editor.Page;

/// <summary>
/// The picker view
/// </summary>
public sealed partial class ImportPagesPickerView
{
    /// <summary>
    /// Creates a new <see cref="ImportPagesPickerView" />
    /// </summary>
    public ImportPagesPickerView()
    {
        this.InitializeComponent();
        this.PagePickerList.SelectionChanged += this.ListViewSelectionChanged;
    }

    /// <summary>
    /// The stuff the view binds to.
    /// </summary>
    public ImportPagesPickerViewModel ViewModel => (ImportPagesPickerViewModel)this.DataContext;

    /// <inheritdoc />
    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            // Detaches the handler so the list stops calling into this view after disposal.
            this.PagePickerList.SelectionChanged -= this.ListViewSelectionChanged;
        }

        base.UnconventionalDispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Items that are not ImportedPageInfo, including the null seen after the reset below, are
        // ignored.
        if (this.PagePickerList.SelectedItem is ImportedPageInfo pack)
        {
            this.ViewModel.Select(pack);
        }

        // Clearing lets the same page be picked twice in a row; the resulting SelectionChanged
        // finds no item and does nothing.
        this.PagePickerList.SelectedIndex = -1;
    }
}
