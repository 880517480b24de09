using System;
using System.ComponentModel;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

/// <summary>
/// Provides an a WinUI 3 command picker page.
/// </summary>
public sealed partial class CommandPickerView : EditorPage
{
    private readonly PointerEventHandler _searchBoxPointerReleasedHandler;

    /// <summary>
    /// Initializes a new instance of the CommandPickerView class.
    /// </summary>
    public CommandPickerView()
    {
        this.InitializeComponent();
        this.CommandPickerList.SelectionChanged += this.OnGridViewSelectionChanged;
        this.CommandPickerList.SizeChanged += this.OnGridViewSizeChanged;
        this.SearchBox.QuerySubmitted += this.OnQuerySubmitted;
        // The delegate is stored so Dispose can pass this same instance to RemoveHandler.
        this._searchBoxPointerReleasedHandler = this.OnSearchBoxPointerReleased;
        // Passing true for handledEventsToo lets this handler run even after the search box's own
        // text input has marked the release as handled.
        this.SearchBox.AddHandler(PointerReleasedEvent, this._searchBoxPointerReleasedHandler, true);
    }

    /// <summary>
    /// Gets the view model for the page.
    /// </summary>
    public CommandPickerViewModel ViewModel =>
        (CommandPickerViewModel)this.DataContext;

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.SearchBox.RemoveHandler(PointerReleasedEvent, this._searchBoxPointerReleasedHandler);
            this.CommandPickerList.SelectionChanged -= this.OnGridViewSelectionChanged;
            this.CommandPickerList.SizeChanged -= this.OnGridViewSizeChanged;
            this.SearchBox.QuerySubmitted -= this.OnQuerySubmitted;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Handles the way GridView's SelectedItem is kept
    /// in sync with ListView behavior.
    /// </summary>
    /// <param name="sender">The object raising the event.</param>
    /// <param name="e">The event data.</param>
    private void OnGridViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedIndex = this.CommandPickerList.SelectedIndex;
        // Returns when nothing is selected or the tile's container has not been created.
        if (this.CommandPickerList.ContainerFromIndex(selectedIndex) is not GridViewItem selectedItem)
        {
            return;
        }
            
        var selectedMenuItem = this.CommandPickerList.SelectedItem as CommandPickerItem;
        if (selectedMenuItem == null)
        {
            return;
        }

        // Clearing the tile's selection lets the same tile be picked again. The SelectionChanged
        // raised by this clear finds no selected item and returns early.
        selectedItem.IsSelected = false; // Reset GridView behavior
        this.ViewModel.SelectedCommandPickerItem = selectedMenuItem;
    }

    private void OnGridViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Set item width to 1/n so we can show n items side-by-side.
        double n = Math.Max(1, Math.Floor(e.NewSize.Width / 250.0));
        // Relies on the ItemsWrapGrid panel declared in the XAML.
        var wrapGrid = (ItemsWrapGrid)this.CommandPickerList.ItemsPanelRoot;
        // For example, a width of 800 gives n = floor(3.2) = 3 and an item width of about 264.7.
        // Widths under 250 still give one column.
        wrapGrid.ItemWidth = e.NewSize.Width / n - 2;
    }

    private void OnQuerySubmitted(
        object sender,
        AutoSuggestBoxQuerySubmittedEventArgs e)
    {
        if (sender is AutoSuggestBox asb)
        {
            TextControlHelper.LoseFocusFrom(asb);
        }
    }

    private void OnSearchBoxPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        TextControlHelper.TryShowInputPane(this.SearchBox);
    }
}
