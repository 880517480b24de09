/*
 * A WinUI editor page that turns a tap on one of four list rows into a call that opens the
 * matching sub-editor on its view model. The constructor subscribes to selection changes and
 * Dispose unsubscribes. When loaded, the page gives every row title the width of the widest title
 * and puts focus on the title row.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Sensory.AccessIt.BehaviourSupport.Controls;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class MiniScheduleParametersView : EditorPage
{
    public MiniScheduleParametersView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// A direct cast, so this throws if DataContext is some other type.
    /// </summary>
    public MiniScheduleParametersViewModel ViewModel => (MiniScheduleParametersViewModel)DataContext;

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        // Runs on load, when the row titles can report their widths.
        UpdateTitleMinWidth();
        TitleListItem.HandleFocus(Microsoft.UI.Xaml.FocusState.Programmatic);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            ListView.SelectionChanged -= ListViewSelectionChanged;
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection below raises this event again with nothing added, and this guard
        // returns early for that call.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem listViewItem) return;

        if (listViewItem == FirstListViewItem)
            ViewModel.ShowSubEditor(MiniScheduleParametersViewModel.MiniScheduleSubEditorType.First);
        if (listViewItem == NextListViewItem)
            ViewModel.ShowSubEditor(MiniScheduleParametersViewModel.MiniScheduleSubEditorType.Next);
        else if (listViewItem == ThenListViewItem)
            ViewModel.ShowSubEditor(MiniScheduleParametersViewModel.MiniScheduleSubEditorType.Then);
        if (listViewItem == LastListViewItem)
            ViewModel.ShowSubEditor(MiniScheduleParametersViewModel.MiniScheduleSubEditorType.Last);

        // Deselecting lets the same row be tapped again and still raise SelectionChanged.
        listViewItem.IsSelected = false;
    }

    private void UpdateTitleMinWidth()
    {
        BehaviorSupportButtonContentListViewItem[] behaviorSupportButtonContentListViewItems =
        [
            FirstListViewItem,
            NextListViewItem,
            ThenListViewItem,
            LastListViewItem
        ];
        // Starts from the title row, so the result is the largest of five widths; for example,
        // widths 80, 120 and 95 give 120 to every row.
        var titleMinWidth = TitleListItem.GetTitleWidth();
        foreach (var item in behaviorSupportButtonContentListViewItems)
        {
            var width = item.GetTitleWidth();
            if (width > titleMinWidth)
                titleMinWidth = width;
        }

        foreach (var item in behaviorSupportButtonContentListViewItems)
            item.TitleMinWidth = titleMinWidth;

        TitleListItem.TitleMinWidth = titleMinWidth;
    }
}
