/*
 * A picker page lists integer dimensions and marks the current one with a check icon rather than
 * with list selection. A one-way binding copies the view model's Value into SelectedDimension,
 * whose setter moves the icon; tapping an item writes its integer back to ViewModel.Value and then
 * clears the selection.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class GridDimensionCustomPickerView
    : EditorPage
{
    public GridDimensionCustomPickerView()
    {
        InitializeComponent();

        DimensionPickerList.ContainerContentChanging += OnContainerContentChanging;
        DimensionPickerList.SelectionChanged += ListViewSelectionChanged;
    }

    public GridDimensionCustomPickerViewModel ViewModel => (GridDimensionCustomPickerViewModel)DataContext;

    public int SelectedDimension
    {
        get => _selectedDimension;
        set
        {
            // The old value is read before it is overwritten so the previous item's check can be
            // hidden; an unrealized container yields null, which SetCheckVisibility ignores.
            SetCheckVisibility(FindItemByValue(_selectedDimension), false);
            _selectedDimension = value;
            SetCheckVisibility(FindItemByValue(_selectedDimension), true);
        }
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        SetCheckVisibility(FindItemByValue(_selectedDimension), true);
    }

    protected override void InitializeBindings()
    {
        // Disposing the earlier context first keeps repeated calls from leaving two bindings
        // writing to SelectedDimension.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new(this,
            ViewModel,
            BindingDescription,
            true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DimensionPickerList.ContainerContentChanging -= OnContainerContentChanging;
            DimensionPickerList.SelectionChanged -= ListViewSelectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender,
        SelectionChangedEventArgs e)
    {
        var selectedItem = DimensionPickerList?.SelectedItem;
        if (selectedItem is null)
            return;

        var dimension = (int)selectedItem;
        ViewModel.Value = dimension;

        // Clearing IsSelected leaves the check icon as the only marker; any SelectionChanged that
        // follows sees no selected item and returns early.
        var container = DimensionPickerList.ContainerFromItem(dimension) as ListViewItem;
        if (container != null)
            container.IsSelected = false;
    }

    private void OnContainerContentChanging(ListViewBase sender,
        ContainerContentChangingEventArgs args)
    {
        var listViewItem = args.ItemContainer as ListViewItem;
        var dimension = (int?)args.Item;
        // Recycled containers may still show another item's check, so each reuse recomputes it:
        // with _selectedDimension 3, item 3 shows the icon and item 4 hides it.
        var enable = dimension.HasValue && dimension == _selectedDimension;
        SetCheckVisibility(listViewItem, enable);
    }

    private static void SetCheckVisibility(ListViewItem? listViewItem,
        bool visible)
    {
        // A missing container or a template without a child named CheckIcon makes this a no-op.
        var controlIcon = listViewItem?.FindChild("CheckIcon") as SymbolIcon;
        if (controlIcon != null)
            controlIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    private ListViewItem? FindItemByValue(int dimension)
    {
        return DimensionPickerList?.ContainerFromItem(dimension) as ListViewItem;
    }

    /// <summary>
    /// Only vm.Value flows to SelectedDimension; changes go back to the view model through
    /// ListViewSelectionChanged.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GridDimensionCustomPickerView, GridDimensionCustomPickerViewModel>
        BindingDescription =
            new()
            {
                {
                    v => v.SelectedDimension,
                    vm => vm.Value
                }
            };

    private SimpleOneWayBindingContext<GridDimensionCustomPickerView, GridDimensionCustomPickerViewModel>? _bindingContext;
    private int _selectedDimension;
}
