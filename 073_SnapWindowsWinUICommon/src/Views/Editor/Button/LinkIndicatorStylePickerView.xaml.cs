using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Base;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

/// <summary>
/// A page that picks a <see cref="Core.Common.LinkIndicatorStyle"/> for a widget button.
/// </summary>
public sealed partial class LinkIndicatorStylePickerView : EditorPage
{
    /// <summary>
    /// Creates a new instance of the <see cref="LinkIndicatorStylePickerView"/>.
    /// </summary>
    public LinkIndicatorStylePickerView()
    {
        InitializeComponent();

        LinkIndicatorStylePickerList.SelectionChanged += ListViewSelectionChanged;
    }

    /// <summary>
    /// The view model for this view.
    /// </summary>
    public LinkIndicatorStylePickerViewModel ViewModel => (LinkIndicatorStylePickerViewModel)DataContext;

    /// <summary>
    /// Handles a change in the selection in the style list and updates <see cref="LinkIndicatorStylePickerViewModel.EffectiveLinkIndicatorStyle"/>.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The args for the event.</param>
    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The type check also skips the re-entrant call raised by clearing the selection below,
        // where SelectedItem is null, so the view model is not touched.
        if (LinkIndicatorStylePickerList.SelectedItem is EnumItem<Core.Common.LinkIndicatorStyle> selectedItem)
        {
            ViewModel!.EffectiveLinkIndicatorStyle = selectedItem;
        }

        // Clearing the selection lets the same style be picked again and still raise
        // SelectionChanged; this assignment re-enters this handler once.
        LinkIndicatorStylePickerList.SelectedIndex = -1;
    }

    /// <inheritdoc cref="EditorPage.OnLoaded"/>
    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        // Set the top border visible for the top item on first load.
        if(LinkIndicatorStylePickerList.ContainerFromIndex(0) is ListViewItem firstItem)
        {
            // ContainerFromIndex returns null while the first item is not realized, and then no
            // border is set.
            firstItem.BorderThickness = new Thickness(0, 1, 0, 1);
        }
    }

    /// <inheritdoc cref="EditorPage.Dispose(bool)"/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detached here because the handler was attached in the constructor.
            LinkIndicatorStylePickerList.SelectionChanged -= ListViewSelectionChanged;
        }

        base.Dispose(disposing);
    }
}
