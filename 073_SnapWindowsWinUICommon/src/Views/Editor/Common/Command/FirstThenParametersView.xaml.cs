/*
 * Provides the editor page for a command made of a "First" part and a "Then" part. Picking either
 * list entry asks the view model to open the matching sub-editor. The entry is then deselected, so
 * the list acts as a set of buttons that can be picked again. On load, the three list items share
 * one title width and the title item takes focus.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;
using static Snap.Core.ViewModels.Editor.Common.Command.FirstThenParametersViewModel;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class FirstThenParametersView : EditorPage
{
    /// <summary>
    /// The default of 70 applies until a value is set; UpdateTitleMinWidth sets the items' own
    /// widths, not this property.
    /// </summary>
    public static readonly DependencyProperty TitleMinWidthProperty =
        DependencyPropertyHelper.CreateDependencyProperty<FirstThenParametersView>(
            nameof(TitleMinWidth),
            70d,
            null);

    public FirstThenParametersView()
    {
        InitializeComponent();

        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    public FirstThenParametersViewModel ViewModel => (FirstThenParametersViewModel)DataContext;

    public double TitleMinWidth
    {
        get => (double)GetValue(TitleMinWidthProperty);
        set => SetValue(TitleMinWidthProperty, value);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e) {
        base.OnLoaded(sender, e);
        UpdateTitleMinWidth();

        TitleListItem.HandleFocus(FocusState.Programmatic);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Removes the handler attached in the constructor, but only when disposing is true.
            ListView.SelectionChanged -= ListViewSelectionChanged;
        }
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing IsSelected below raises another selection change that adds no item, and this
        // check makes it a no-op.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem item)
        {
            return;
        }

        if (item == FirstListViewItem)
        {
            ViewModel.ShowSubEditor(FirstThenSubEditorType.First);
        }
        else if (item == ThenListViewItem)
        {
            ViewModel.ShowSubEditor(FirstThenSubEditorType.Then);
        }

        item.IsSelected = false;
    }

    private void UpdateTitleMinWidth()
    {
        // For example, title widths of 40, 55 and 62 give all three items a minimum of 62, which
        // lines up their titles.
        var maxWidth = Math.Max(FirstListViewItem.GetTitleWidth(), ThenListViewItem.GetTitleWidth());
        maxWidth = Math.Max(maxWidth, TitleListItem.GetTitleWidth());

        TitleListItem.TitleMinWidth = ThenListViewItem.TitleMinWidth = FirstListViewItem.TitleMinWidth = maxWidth;
    }
}
