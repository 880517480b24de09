/*
 * Lets the user choose a grid dimension from two grid views, preferred and standard, and marks the
 * current choice by showing a selection image inside that item's container. The view model's
 * GridDimension flows one way into SelectedGridDimension through a binding context. A click writes
 * the value back to the view model, and the binding then pushes it back into the setter, which
 * moves the highlight. Highlighting is also reapplied on load and whenever a container is
 * prepared, because a container may not exist yet when the value changes. A list view works as a
 * menu that opens sub-editors.
 */
namespace Snap.Windows.WinUI.Common.Views.Common;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

public sealed partial class GridDimensionPickerView : ParentEditorPage
{ 
    /// <summary>
    /// Built once in the static constructor and shared by every instance; it maps the view model's
    /// GridDimension and SubEditorViewModel onto the view's properties.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GridDimensionPickerView, GridDimensionPickerViewModel> BindingDescription;
    private SimpleOneWayBindingContext<GridDimensionPickerView, GridDimensionPickerViewModel>? _bindingContext;
    /// <summary>
    /// The value last pushed from the view model; items whose dimension equals it get the selection
    /// image.
    /// </summary>
    private GridDimension _selectedGridDimension;

    static GridDimensionPickerView()
    {
        var bindingDescription = new SimpleOneWayBindingDescription<GridDimensionPickerView, GridDimensionPickerViewModel>();
        bindingDescription.Add(v => v.SelectedGridDimension, vm => vm.GridDimension);
        bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
        BindingDescription = bindingDescription;
    }

    public GridDimensionPickerView()
    {
        InitializeComponent();

        // Container content changing event for the preferred grid view.
        this.PreferredDimensionGridView.ContainerContentChanging += this.OnContainerContentChanging;

        // Container content changing event for the standard grid view.
        this.StandardDimensionGridView.ContainerContentChanging += this.OnContainerContentChanging;

        // Preferred grid view item clicked event.
        this.PreferredDimensionGridView.ItemClick += this.OnGridViewItemClick;

        // Standard grid view item clicked event.
        this.StandardDimensionGridView.ItemClick += this.OnGridViewItemClick;

        // List view selection changed event.
        this.ListView.SelectionChanged += this.ListViewSelectionChanged;

        // Resolve image resource.
        this.SelectedImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("Selected_TwoColors.emf");
    }

    public GridDimensionPickerViewModel? ViewModel => (GridDimensionPickerViewModel?)this.DataContext;

    public GridDimension SelectedGridDimension
    {
        get => this._selectedGridDimension;
        set
        {
            // The old container is unmarked before the field is overwritten, because
            // FindItemByValue looks items up by the stored value; reversing the order would leave
            // the old mark visible.
            if (_selectedGridDimension.Equals(value) is false)
            {
                // Un-highlight previously selected item
                this.HighlightItem(this.FindItemByValue(this._selectedGridDimension), false);
                this._selectedGridDimension = value;
                // highlight new selected item
                this.HighlightItem(this.FindItemByValue(this._selectedGridDimension), true);
            }
        }
    }

    public IBritezaImage? SelectedImage { get; private set; }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        // The setter may run before any containers exist, so FindItemByValue returns null there;
        // this call marks the item once the page has loaded.
        this.HighlightItem(this.FindItemByValue(this._selectedGridDimension), true);
    }

    protected override void InitializeBindings()
    {
        // Any earlier context is disposed first, so only the context for the current ViewModel
        // keeps pushing values into the view.
        this._bindingContext?.Dispose();
        this._bindingContext = default;

        this._bindingContext = new SimpleOneWayBindingContext<GridDimensionPickerView, GridDimensionPickerViewModel>(
            this,
            this.ViewModel,
            BindingDescription,
            true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Each handler attached in the constructor is detached here.
            this.PreferredDimensionGridView.ContainerContentChanging -= OnContainerContentChanging;
            this.StandardDimensionGridView.ContainerContentChanging -= OnContainerContentChanging;
            this.PreferredDimensionGridView.ItemClick -= OnGridViewItemClick;
            this.StandardDimensionGridView.ItemClick -= OnGridViewItemClick;
            this.ListView.SelectionChanged -= ListViewSelectionChanged;

            this._bindingContext?.Dispose();
            this._bindingContext = default;
        }
        base.Dispose(disposing);
    }

    private void OnGridViewItemClick(object? sender, ItemClickEventArgs e)
    {
        // Clicks on anything other than a GridDimensionInfo are ignored; the highlight is not
        // changed here but when the binding sets SelectedGridDimension.
        if (e.ClickedItem is not GridDimensionInfo gridDimensionInfo)
        {
            return;
        }

        // Set selected grid dimension.
        this.ViewModel!.GridDimension = gridDimensionInfo.GridDimension;
    }

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        GridViewItem? container = args.ItemContainer as GridViewItem;
        // Containers are reused, so each one is explicitly turned on or off; without the false
        // case, a reused container could keep a stale mark.
        bool selected = args.Item as GridDimensionInfo is GridDimensionInfo GridDimensionInfo && GridDimensionInfo.GridDimension.Equals(this._selectedGridDimension);
        this.HighlightItem(container, selected);
    }

    private void HighlightItem(GridViewItem? gridItem, bool selected)
    {
        if (gridItem is not null)
        {
            // Nothing happens if the template has no child named PART_SelectedImage or if that
            // child is not a CompositionImage.
            if (gridItem.FindChild("PART_SelectedImage") is CompositionImage selectedImage)
            {
                selectedImage.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    private GridViewItem? FindItemByValue(GridDimension gridDimension)
    {
        // If either Items collection is null, the result is null even when the other list holds
        // the value.
        if (this.PreferredDimensionGridView.Items == null || this.StandardDimensionGridView.Items == null)
        {
            return null;
        }

        // Search for preferred item.
        int index = 0;
        // The preferred list is searched first, so a dimension present in both lists resolves to
        // its preferred container; ContainerFromIndex gives null for an item with no container
        // yet.
        foreach (object item in PreferredDimensionGridView.Items)
        {
            GridDimensionInfo fileInfoForFileName = (GridDimensionInfo)item;
            if (fileInfoForFileName.GridDimension .Equals(gridDimension) is true)
            {
                return PreferredDimensionGridView.ContainerFromIndex(index) as GridViewItem;
            }

            index++;
        }

        // Search for standard item.
        index = 0;
        foreach (object item in StandardDimensionGridView.Items)
        {
            GridDimensionInfo fileInfo = (GridDimensionInfo)item;
            if (fileInfo.GridDimension.Equals(gridDimension) is true)
            {
                return StandardDimensionGridView.ContainerFromIndex(index) as GridViewItem;
            }

            index++;
        }

        // Grid dimension not found.
        return null;
    }

    private void ListViewSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Only the first added item is used, and it must itself be a ListViewItem, not a data
        // item.
        ListViewItem? item = e.AddedItems?.FirstOrDefault() as ListViewItem;

        // If nothing was selected, return.
        if (item == null)
        {
            return;
        }

        if (item.Tag != null)
        {
            // The Tag must hold a boxed GridDimensionPickerSubEditorType for this cast to succeed.
            this.ViewModel!.ShowSubEditor((GridDimensionPickerSubEditorType)item.Tag);
        }
        // Clearing the selection lets the same entry be picked again; the resulting
        // SelectionChanged has no added items, so it returns early.
        item.IsSelected = false;
    }

}
