/*
 * Shows a list of users, marks the view model's selected user with a check icon on its row, and
 * opens a menu flyout of backup destinations next to a row's backup button when the view model
 * supplies a chooser. A one-way binding context pushes the view model's SelectedUser and
 * BackupDestinationChooserViewModel into this view's properties, and their setters do the visual
 * work. List selection serves only as a click signal: the clicked item is forwarded to the view
 * model and the selection is cleared again. Delete confirmation is tracked for one row at a time,
 * and a new click or a row's cancel request dismisses it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Base;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

public sealed partial class UserPickerView : EditorPage
{
    /// <summary>
    /// Shared by every instance; filled once by the static constructor and handed to each binding
    /// context in InitializeBindings.
    /// </summary>
    private static readonly
        SimpleOneWayBindingDescription<UserPickerView, UserPickerViewModel> BindingDescription;

    private MenuFlyout? _backupDestinationChooserView;
    private ExportPackageDestinationChooserViewModel? _backupDestinationChooserViewModel;
    private SimpleOneWayBindingContext<UserPickerView, UserPickerViewModel>? _bindingContext;
    /// <summary>
    /// Row whose delete confirmation is showing, or null; OnDeleteClicked keeps this to at most one
    /// row.
    /// </summary>
    private DeletableListViewItemContent? _itemPendingDelete;
    private UserPickerItemInfo? _selectedUser;

    static UserPickerView()
    {
        BindingDescription = new SimpleOneWayBindingDescription<UserPickerView, UserPickerViewModel>();
        BindingDescription.Add(v => v.SelectedUser, vm => vm.SelectedUser);
        BindingDescription.Add(v => v.BackupDestinationChooserViewModel, vm => vm.BackupDestinationChooserViewModel);
    }

    public UserPickerView()
    {
        InitializeComponent();
        UserPickerList.SelectionChanged += OnSelectionChanged;
        UserPickerList.ContainerContentChanging += OnContainerContentChanging;
        DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
    }

    /// <summary>
    /// Gives null when DataContext is null and throws InvalidCastException when it holds another
    /// type.
    /// </summary>
    public new UserPickerViewModel ViewModel => (UserPickerViewModel)DataContext;

    public ExportPackageDestinationChooserViewModel? BackupDestinationChooserViewModel
    {
        get => _backupDestinationChooserViewModel;
        set
        {
            // The same chooser is ignored, so an open flyout isn't rebuilt or reopened.
            if (_backupDestinationChooserViewModel == value)
                return;

            // The old flyout is hidden and the old chooser disposed before the new one is stored;
            // a null value only tears down.
            _backupDestinationChooserView?.Hide();
            _backupDestinationChooserView = null;
            _backupDestinationChooserViewModel?.DisposeIfDisposable();
            _backupDestinationChooserViewModel = value;
            if (_backupDestinationChooserViewModel == null)
                return;
            // One item per destination option, followed by a separator and a cancel item.
            _backupDestinationChooserView = new MenuFlyout();
            foreach (var valueOption in value.ValueOptions)
                _backupDestinationChooserView.Items.Add(new MenuFlyoutItem
                {
                    Text = valueOption.FriendlyName,
                    Command = value.SelectItemCommand,
                    CommandParameter = valueOption
                });
            _backupDestinationChooserView.Items.Add(new MenuFlyoutSeparator());
            _backupDestinationChooserView.Items.Add(new MenuFlyoutItem
            {
                Text = _backupDestinationChooserViewModel.CancelLabel,
                Command = _backupDestinationChooserViewModel.CancelCommand
            });
            // The handler reads the field when the flyout closes, so it runs the cancel command of
            // whichever chooser is stored at that moment.
            _backupDestinationChooserView.Closed += (sender, o) =>
                _backupDestinationChooserViewModel?.CancelCommand?.Execute(null);
            // Anchors the flyout to the BackupButton inside the row for the chooser's user.
            _backupDestinationChooserView.ShowAt(
                FindItemByValue(_backupDestinationChooserViewModel.User).FindChild("BackupButton"));
        }
    }

    public IMvxCommand DeleteCommand { get; }

    public UserPickerItemInfo? SelectedUser
    {
        get => _selectedUser;
        set
        {
            // The old row's check is cleared before the new one is shown; rows without a realized
            // container are skipped.
            SetCheckVisibility(_selectedUser, false);
            _selectedUser = value;
            SetCheckVisibility(_selectedUser, true);
        }
    }

    protected override void InitializeBindings()
    {
        // The previous context is disposed first so that a second initialization doesn't leave two
        // contexts pushing values.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new
            SimpleOneWayBindingContext<UserPickerView, UserPickerViewModel>(this, ViewModel,
                BindingDescription, true);
        base.InitializeBindings();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            UserPickerList.SelectionChanged -= OnSelectionChanged;
            UserPickerList.ContainerContentChanging -= OnContainerContentChanging;
            // Only realized containers can be reached, because ContainerFromIndex gives null for
            // virtualized rows.
            for (var i = 0; i < UserPickerList.Items.Count; i++)
            {
                var listItem = UserPickerList.ContainerFromIndex(i) as ListViewItem;
                if (listItem == null)
                    continue;
                var content = listItem.FindChild("UserPickerListItemContent") as DeletableListViewItemContent;
                if (content != null)
                    content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
            }

            if (_backupDestinationChooserView != null)
            {
                _backupDestinationChooserView?.Hide();
                _backupDestinationChooserView = null;
            }

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedItem = UserPickerList.SelectedItem;
        // While a confirmation is open, the click only dismisses it and nothing reaches the view
        // model.
        if (CancelDeleteConfirmation())
        {
            UserPickerList.SelectedIndex = -1;
            return;
        }

        if (selectedItem is UserPickerItemInfo selectedIndex)
            ViewModel.SelectedUser = selectedIndex;
        // Clearing the selection lets the same row be tapped again. It re-enters this handler with
        // a null item, and with no pending delete that pass only resets the index again.
        UserPickerList.SelectedIndex = -1;
    }

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        var itemContainer = args.ItemContainer as ListViewItem;
        // Containers are recycled, so the check is recomputed for whichever item is placed into
        // the container.
        var itemIsSelectedUser = args.Item is UserPickerItemInfo item && item.Equals(ViewModel.SelectedUser);
        SetCheckVisibility(itemContainer, itemIsSelectedUser);
        var content = itemContainer?.FindChild("UserPickerListItemContent") as DeletableListViewItemContent;
        if (content == null)
            return;
        // A non-null item means the container is now in use, so it subscribes. Otherwise the
        // container is being cleared, so it unsubscribes.
        if (UserPickerList.ItemFromContainer(args.ItemContainer) != null)
            content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
        else
            content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
    }

    private void SetCheckVisibility(UserPickerItemInfo? selectedUser, bool visible)
    {
        if (selectedUser == null)
            return;
        // Looks up the row by the item's User rather than by the item itself.
        SetCheckVisibility(FindItemByValue(selectedUser.User), visible);
    }

    private void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
    {
        var symbolIcon = listViewItem?.FindChild("CheckIcon") as SymbolIcon;
        if (symbolIcon != null)
            symbolIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    private ListViewItem? FindItemByValue(IUserDescriptor user)
    {
        if (UserPickerList.Items == null)
            return null;
        // Linear search comparing each item's User with Equals. It gives a container only if that
        // row is realized.
        var index = UserPickerList.Items.ToList().FindIndex(item =>
        {
            var pickerItemInfo = item as UserPickerItemInfo;
            return pickerItemInfo != null && pickerItemInfo.User.Equals(user);
        });
        if (index < 0)
            return null;
        return UserPickerList.ContainerFromIndex(index) as ListViewItem;
    }

    /// <summary>
    /// Returns true only when a confirmation was actually dismissed, which lets OnSelectionChanged
    /// consume that click.
    /// </summary>
    private bool CancelDeleteConfirmation()
    {
        if (_itemPendingDelete == null)
            return false;
        _itemPendingDelete.CancelDeleteConfirmation();
        _itemPendingDelete = null;
        return true;
    }

    private void OnDeleteClicked(DeletableListViewItemContent content)
    {
        // Dismisses another row's confirmation before showing this one.
        CancelDeleteConfirmation();
        _itemPendingDelete = content;
        _itemPendingDelete.ShowDeleteConfirmation();
    }

    private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
    {
        // Raised by a row's content; it dismisses whichever confirmation is pending, not
        // necessarily the sender's.
        CancelDeleteConfirmation();
    }
}
