/*
 * Lists the button content types and marks the chosen one with a check icon. A static one-way
 * binding description copies the view model's Value into SelectedButtonType. That property's
 * setter hides the check on the previous item's container and shows it on the new one. List
 * containers are created and recycled as the list scrolls, so OnContainerContentChanging
 * re-applies the check state whenever a container is filled. A click writes the picked value to
 * the view model and then runs its OnTypeSelectedAction callback.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

/// <summary>
///     Page for choosing the content type of a button.
/// </summary>
public sealed partial class ButtonEditorTypePickerView
    : EditorPage
{
    private static readonly SimpleOneWayBindingDescription<ButtonEditorTypePickerView,
            ButtonEditorTypePickerViewModel>
        BindingDescription;
    
    private SimpleOneWayBindingContext<ButtonEditorTypePickerView,
        ButtonEditorTypePickerViewModel>? _bindingContext;

    static ButtonEditorTypePickerView()
    {
        BindingDescription = new SimpleOneWayBindingDescription<ButtonEditorTypePickerView,
            ButtonEditorTypePickerViewModel>();
        // The description is built once for the type and shared by every instance; each instance
        // applies it through its own binding context.
        BindingDescription.Add(v => v.SelectedButtonType, vm => vm.Value);
    }
    
    public ButtonEditorTypePickerView()
    {
        InitializeComponent();

        ButtonTypeList.ItemClick += ButtonTypeList_OnItemClick;
        ButtonTypeList.ContainerContentChanging += OnContainerContentChanging;
    }

    /// <summary>
    ///     Gets the ViewModel.
    /// </summary>
    public new ButtonEditorTypePickerViewModel ViewModel => (ButtonEditorTypePickerViewModel)DataContext;

    private ButtonContentType _selectedButtonType;
    
    /// <summary>
    /// Gets or sets the selected button type.
    /// </summary>
    public ButtonContentType SelectedButtonType
    {
        get => _selectedButtonType;
        set
        {
            // Hide check from the old item
            var oldItem = FindItemByValue(_selectedButtonType);
            SetCheckVisibility(oldItem, false);
            _selectedButtonType = value;
            // Show check next to the new item
            var newItem = FindItemByValue(_selectedButtonType);
            SetCheckVisibility(newItem, true);
        }
    }

    /// <inheritdoc />
    protected override void InitializeBindings()
    {
        // The old context is disposed first so that re-initializing does not leave two contexts
        // pushing values into the same view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<ButtonEditorTypePickerView,
            ButtonEditorTypePickerViewModel>(this, ViewModel, BindingDescription);
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ButtonTypeList.ItemClick -= ButtonTypeList_OnItemClick;
            ButtonTypeList.ContainerContentChanging -= OnContainerContentChanging;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }
    
    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        var itemContainer = args.ItemContainer as ListViewItem;
        // The item is compared with the current field, so a recycled container that now holds a
        // different type has its check cleared; an item that is not a ButtonTypeInfo gives false.
        bool isChecked = (args.Item as ButtonTypeInfo)?.Value.Equals(_selectedButtonType) == true;
        SetCheckVisibility(itemContainer, isChecked);
    }
    
    private static void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
    {
        // The icon is found by the name CheckIcon among the item's children; if it is missing or
        // is not a SymbolIcon, nothing changes.
        if (listViewItem?.FindChild("CheckIcon") is SymbolIcon checkIcon)
        {
            checkIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
    
    private ListViewItem? FindItemByValue(ButtonContentType buttonType)
    {
        if (ButtonTypeList.Items == null)
        {
            return null;
        }
        // Every item is cast to ButtonTypeInfo, so the list must hold only that type; when no item
        // matches, btn is null.
        var btn = ButtonTypeList.Items.FirstOrDefault(info => ((ButtonTypeInfo)info).Value.Equals(buttonType));
        return ButtonTypeList.ContainerFromItem(btn) as ListViewItem;
    }
    
    private void ButtonTypeList_OnItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not ButtonTypeInfo buttonType)
        {
            return;
        }
        // Value is set before the callback runs, so the callback sees the new selection.
        ViewModel.Value = buttonType.Value;
        ViewModel.OnTypeSelectedAction?.Invoke();
    }
}
