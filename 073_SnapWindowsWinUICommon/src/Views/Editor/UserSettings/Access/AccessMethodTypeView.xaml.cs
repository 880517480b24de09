/*
 * Shows a list of access method types and marks the selected one with a check icon. Clicking an
 * item writes its type to the view model's Value, and the binding description maps Value onto
 * SelectedAccessMethodType. That property's setter hides the check on the old item's container and
 * shows it on the new one. Containers are realized and recycled by the list, so
 * OnContainerContentChanging sets the check again each time a container is filled.
 */
#nullable enable
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class AccessMethodTypeView : EditorPage
{
    private static readonly SimpleOneWayBindingDescription<AccessMethodTypeView, AccessMethodTypeViewModel> BindingDescription = new()
    {
        { v => v.SelectedAccessMethodType, vm => vm.Value},
    };

    private SimpleOneWayBindingContext<AccessMethodTypeView, AccessMethodTypeViewModel>? _bindingContext;
    private AccessMethodType _selectedAccessMethodType;

    public AccessMethodTypeView()
    {
        InitializeComponent();

        AccessMethodTypeList.ItemClick += AccessMethodTypeList_OnItemClick;
        AccessMethodTypeList.ContainerContentChanging += OnContainerContentChanging;
    }

    public new AccessMethodTypeViewModel ViewModel => (AccessMethodTypeViewModel) DataContext;
    
    public AccessMethodType SelectedAccessMethodType
    {
        get => _selectedAccessMethodType;
        set
        {
            // Clears the old item before storing the new value. FindItemByValue yields null for an
            // unrealized container, and SetCheckVisibility then does nothing.
            SetCheckVisibility(FindItemByValue(_selectedAccessMethodType), false);
            _selectedAccessMethodType = value;
            SetCheckVisibility(FindItemByValue(_selectedAccessMethodType), true);
        }
    }

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // Disposes the previous context so that calling this more than once leaves only one live
        // binding.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            AccessMethodTypeList.ItemClick -= AccessMethodTypeList_OnItemClick;
            AccessMethodTypeList.ContainerContentChanging -= OnContainerContentChanging;
        }

        base.Dispose(disposing);
    }

    private void AccessMethodTypeList_OnItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not AccessMethodTypeInfo info)
        {
            return;
        }

        // Leaves the check icon alone here and relies on the binding to reach
        // SelectedAccessMethodType.
        ViewModel.Value = info.Type;
    }

    private static void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
    {
        var icon = listViewItem?.FindChild("CheckIcon") as SymbolIcon;
        if (icon != null)
        {
            icon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private ListViewItem? FindItemByValue(AccessMethodType accessMethodType)
    {
        if (AccessMethodTypeList.Items == null)
        {
            return null;
        }

        // Every item must be an AccessMethodTypeInfo, or the cast throws.
        object? item = AccessMethodTypeList.Items.FirstOrDefault(info => ((AccessMethodTypeInfo) info).Type.Equals(accessMethodType));

        // Returns null when the item has no realized container.
        return AccessMethodTypeList.ContainerFromItem(item) as ListViewItem;
    }

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        if (args.ItemContainer is not ListViewItem item)
        {
            return;
        }

        if (args.Item is not AccessMethodTypeInfo info)
        {
            return;
        }

        // Sets the icon both ways because a recycled container may still show the check left by
        // another item.
        bool visible = info.Type.Equals(_selectedAccessMethodType);
        SetCheckVisibility(item, visible);
    }
}
