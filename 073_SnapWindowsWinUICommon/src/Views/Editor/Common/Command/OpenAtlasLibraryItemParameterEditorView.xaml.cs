/*
 * Shows atlas library items in a grid dialog, sends item clicks to the view model's select
 * command, and marks the view model's selected item with a "Checkmark" element. A static binding
 * description pairs the view's SelectedItem and FetchingContents with the view model's properties,
 * and each instance's binding context uses it until Dispose. Setting SelectedItem redraws
 * checkmarks at once. When fetching ends before the selected item has been found in the grid, a
 * 100 ms timer runs the redraw again.
 */
using System;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Interfaces.Internal;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class OpenAtlasLibraryItemParameterEditorView
    : SnapDialog
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance of the dialog.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<OpenAtlasLibraryItemParameterEditorView, OpenAtlasLibraryItemParameterEditorViewModel>
        ViewModelBindingDescription;

    private bool _fetchingContents;

    /// <summary>
    /// Set once the selected item is matched in the grid, so later fetches no longer start the
    /// delayed retry.
    /// </summary>
    private bool _initializedSelection;

    private IAtlasLibraryItem? _selectedItem;

    private SimpleOneWayBindingContext<OpenAtlasLibraryItemParameterEditorView, OpenAtlasLibraryItemParameterEditorViewModel>? _viewModelBindingContext;

    static OpenAtlasLibraryItemParameterEditorView()
    {
        ViewModelBindingDescription = new();
        ViewModelBindingDescription.Add(v => v.SelectedItem, vm => vm.SelectedItem);
        ViewModelBindingDescription.Add(v => v.FetchingContents, vm => vm.FetchingContents);
    }

    public OpenAtlasLibraryItemParameterEditorView(OpenAtlasLibraryItemParameterEditorViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        ItemsGridView.ItemClick += OnItemSelected;
        DataContextHandler.DataContext = viewModel;

        _viewModelBindingContext = new(this, viewModel, ViewModelBindingDescription, true);
    }

    public OpenAtlasLibraryItemParameterEditorViewModel ViewModel
    {
        get => (OpenAtlasLibraryItemParameterEditorViewModel)DataContext;
    }

    public IAtlasLibraryItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;

            UpdateSelection(_selectedItem);
        }
    }

    public bool FetchingContents
    {
        get => _fetchingContents;
        set
        {
            _fetchingContents = value;

            // When the folder contents finish loading, update the selected item.
            if (!_fetchingContents && !_initializedSelection && SelectedItem is not null)
            {
                // Need to introduce a brief delay to ensure that the items inside of the gridview
                // get updated before we attempt to locate them and update which is selected.
                DispatcherTimer selectTimer = new()
                {
                    Interval = TimeSpan.FromMilliseconds(100),
                };
                selectTimer.Tick += (s, o) =>
                {
                    UpdateSelection(SelectedItem);
                    // Stopping on the first tick makes the retry run only once.
                    selectTimer.Stop();
                };
                selectTimer.Start();
            }
        }
    }

    private void OnItemSelected(object sender, ItemClickEventArgs e)
    {
        // Clicks on anything that isn't a library item are ignored.
        if (e.ClickedItem is not IAtlasLibraryItem selectedItem)
        {
            return;
        }

        // The view does not set the selection here; the change goes through the command.
        ViewModel.SelectItemCommand.Execute(selectedItem);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // When called with disposing false, the handler and binding context are left alone.
        if (!disposing)
        {
            return;
        }

        ItemsGridView.ItemClick -= OnItemSelected;

        _viewModelBindingContext?.Dispose();
        _viewModelBindingContext = null;
    }

    /// <summary>
    /// Items are matched by Id, not by reference. A null item collapses every checkmark. Items with
    /// no generated container yet are skipped, so their checkmark is not updated.
    /// </summary>
    private void UpdateSelection(IAtlasLibraryItem? item)
    {
        var items = ItemsGridView?.Items;
        if (items is null)
        {
            return;
        }

        foreach (IAtlasLibraryItem source in ItemsGridView.Items)
        {
            bool isSelectedItem = item is not null && source.Id == item.Id;
            if (isSelectedItem)
            {
                // Matching the item here is what stops the FetchingContents timer retry.
                _initializedSelection = true;
                ItemsGridView.ScrollIntoView(item);
            }

            if (ItemsGridView.ContainerFromItem(source) is GridViewItem container)
            {
                var visualTreeHelperItem = container.FindChild("Checkmark");
                if (visualTreeHelperItem is FrameworkElement frameworkElementItem)
                {
                    frameworkElementItem.Visibility = !isSelectedItem ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }
    }
}
