/*
 * Lists remote buttons and shows a check icon on the item that matches the view model's
 * SelectedRemoteButton. A one-way binding pushes that view model value into this page's
 * SelectedRemoteButton property, whose setter moves the check from the old item's container to the
 * new one. Tapping an item writes it to ViewModel.Value and clears the list's own selection, so
 * only the check icon marks the choice. Containers that are prepared later get their check state
 * in OnContainerContentChanging.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.EntityModel;
using ListView = Microsoft.UI.Xaml.Controls.ListView;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common.Command.IR;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR;

public sealed partial class RemoteButtonPickerView : EditorPage
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance; each binding context
    /// applies it to its own page and view model.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<RemoteButtonPickerView, RemoteButtonPickerViewModel>
        BindingDescription;

    private SimpleOneWayBindingContext<RemoteButtonPickerView, RemoteButtonPickerViewModel>? _bindingContext;

    static RemoteButtonPickerView()
    {
        var description = new SimpleOneWayBindingDescription<RemoteButtonPickerView, RemoteButtonPickerViewModel>();
        // Maps the view model's SelectedRemoteButton onto this page's property of the same name,
        // so changes flow only from view model to view.
        description.Add(v => v.SelectedRemoteButton, vm => vm.SelectedRemoteButton);
        BindingDescription = description;
    }

    public RemoteButtonPickerView()
    {
        InitializeComponent();

        RemoteButtonList.SelectionChanged += ListViewSelectionChanged;
        RemoteButtonList.ContainerContentChanging += OnContainerContentChanging!;
    }

    public RemoteButtonPickerViewModel ViewModel => (RemoteButtonPickerViewModel)this.DataContext;

    private RemoteButton? _selectedRemoteButton;

    public RemoteButton? SelectedRemoteButton
    {
        get => _selectedRemoteButton;
        set
        {
            // The old check must be hidden before the field changes, because afterwards its
            // container can no longer be looked up. A value without a container found yields null
            // and is skipped.
            SetCheckVisibility(FindItemByValue(_selectedRemoteButton), false);
            _selectedRemoteButton = value;
            SetCheckVisibility(FindItemByValue(_selectedRemoteButton), true);
        }
    }

    /// <inheritdoc />
    protected override void OnLoaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        // Containers may not have existed when the setter last ran, so the check is applied again
        // once the page is loaded.
        SetCheckVisibility(FindItemByValue(_selectedRemoteButton), true);
    }

    /// <inheritdoc />
    protected override void InitializeBindings()
    {
        // This uses a Snap simple binding to bind out own properties to the ViewModels 
        //   Edit RemoteButtonPickerView.BindingDescription to add additional binds
        _bindingContext?.Dispose();
        // Disposing the previous context first stops its bindings from still writing to this page
        // after re-initialization.
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<RemoteButtonPickerView, RemoteButtonPickerViewModel>(this, ViewModel, BindingDescription, true);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            RemoteButtonList.SelectionChanged -= ListViewSelectionChanged;
            RemoteButtonList.ContainerContentChanging -= OnContainerContentChanging!;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // when an item is selected, update the ViewModel and clear the SelectedItem
        var itemSelected = RemoteButtonList.SelectedItem as RemoteButton;
        if (itemSelected == null)
            return;
        ViewModel.Value = itemSelected;
        // Clearing the selection lets the same item be tapped again; the resulting null
        // SelectedItem is caught by the check above.
        RemoteButtonList.SelectedIndex = -1;
    }

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // update the checkmark visibility on every item
        var listViewItem = args.ItemContainer as ListViewItem;
        var listViewItemValue = args.Item as RemoteButton;
        // With no selection the field is null and Equals returns false, so every item is
        // unchecked.
        var selected = listViewItemValue != null && listViewItemValue.Equals(_selectedRemoteButton);
        SetCheckVisibility(listViewItem, selected);
    }

    private static void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
    {
        // this can be null when an item is added to the collection,
        //   another pass will process the item
        if (listViewItem?.FindChild("CheckIcon") is not SymbolIcon icon)
            return;
        icon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    private ListViewItem? FindItemByValue(RemoteButton? remoteButton)
    {
        // Returns null when the item has no container.
        return RemoteButtonList?.ContainerFromItem(remoteButton) as ListViewItem;
    }
}
