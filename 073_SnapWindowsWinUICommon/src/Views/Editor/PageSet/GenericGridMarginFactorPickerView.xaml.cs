/*
 * Shows grid margin factor choices in a list and marks the one that matches the view model's value
 * with a check icon. A one-way binding copies the view model's Value into
 * SelectedGridMarginFactor, and its setter moves the check from the old item to the new one.
 * Picking an item writes its factor back to the view model and clears the list's own selection, so
 * only the check icon shows the choice. Item containers that are created or recycled later get
 * their check when their content is set, and the check is applied again when the page loads.
 */
using System;
using System.Linq;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class GenericGridMarginFactorPickerView : EditorPage
{
    private static readonly SimpleOneWayBindingDescription<GenericGridMarginFactorPickerView, GenericGridMarginFactorPickerViewModel> BindingDescription;
    private SimpleOneWayBindingContext<GenericGridMarginFactorPickerView, GenericGridMarginFactorPickerViewModel>? _bindingContext;
    private float _selectedGridMarginFactor;

    static GenericGridMarginFactorPickerView()
    {
        var bindingDescription = new SimpleOneWayBindingDescription<GenericGridMarginFactorPickerView, GenericGridMarginFactorPickerViewModel>();
        // The binding runs only from the view model to the view; changes go back to the view model
        // only through ListViewSelectionChanged.
        bindingDescription.Add(v => v.SelectedGridMarginFactor, vm => vm.Value);
        BindingDescription = bindingDescription;
    }

    public GenericGridMarginFactorPickerView()
    {
        InitializeComponent();
        GridMarginFactorPickerList.SelectionChanged += ListViewSelectionChanged;
        GridMarginFactorPickerList.ContainerContentChanging += OnContainerContentChanging;
    }

    public GenericGridMarginFactorPickerViewModel? ViewModel => (GenericGridMarginFactorPickerViewModel?)base.DataContext;

    public float SelectedGridMarginFactor
    {
        get => _selectedGridMarginFactor;
        set
        {
            // The check on the old value's item must be hidden before the field changes, or that
            // old check would stay visible.
            SetCheckVisibility(FindItemByValue(_selectedGridMarginFactor),false);
            _selectedGridMarginFactor = value;
            SetCheckVisibility(FindItemByValue(_selectedGridMarginFactor),true);
        }
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        SetCheckVisibility(FindItemByValue(_selectedGridMarginFactor),true);
    }

    protected override void InitializeBindings()
    {
        // The previous context is disposed before a new one is made, so only one context is held
        // for the current view model.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<GenericGridMarginFactorPickerView, GenericGridMarginFactorPickerViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            GridMarginFactorPickerList.SelectionChanged -= ListViewSelectionChanged;
            GridMarginFactorPickerList.ContainerContentChanging -= OnContainerContentChanging;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedItem = GridMarginFactorPickerList.SelectedItem as GridMarginFactorInfo;
        if (selectedItem == null)
        {
            return;
        }

        ViewModel!.Value = selectedItem.Factor;

        // Clearing IsSelected raises SelectionChanged again with no selected item, and that call
        // returns early; clearing it also lets the same item be picked again.
        if (GridMarginFactorPickerList.ContainerFromItem(selectedItem) is ListViewItem container)
        {
            container.IsSelected = false;
        }
    }

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        var listViewItem = args.ItemContainer as ListViewItem;
        var gridMarginFactorInfo = args.Item as GridMarginFactorInfo;
        // A difference smaller than float.Epsilon only matches nearly equal factors, so a value
        // near 1.0 must match almost exactly.
        bool visible = gridMarginFactorInfo is not null && (Math.Abs(gridMarginFactorInfo.Factor - _selectedGridMarginFactor) < float.Epsilon);
        SetCheckVisibility(listViewItem,visible);
    }

    private static void SetCheckVisibility(ListViewItem? listViewItem,bool visible)
    {
        // If there is no container, or no "CheckIcon" SymbolIcon inside it, nothing changes.
        if (listViewItem?.FindChild("CheckIcon") is SymbolIcon checkIcon)
        {
            checkIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private ListViewItem? FindItemByValue(float gridMarginFactor)
    {
        if (GridMarginFactorPickerList.Items == null)
        {
            return null;
        }

        // Each item is cast to GridMarginFactorInfo. ContainerFromItem returns null for items that
        // have no realized container yet, and OnContainerContentChanging sets their check when
        // they appear.
        var gridMarginFactorInfo = (GridMarginFactorInfo?)GridMarginFactorPickerList.Items.FirstOrDefault(fs => Math.Abs(((GridMarginFactorInfo)fs).Factor - gridMarginFactor) < float.Epsilon);
        return GridMarginFactorPickerList.ContainerFromItem(gridMarginFactorInfo) as ListViewItem;
    }
}
