/*
 * Shows a list of remotes that the user picks from, writing the choice into the view model's
 * Value, and lets entries be deleted after a two-step confirmation. A delete click shows a
 * confirmation on one item's content, which is tracked in _itemPendingDelete, and confirming runs
 * the view model's delete command. Item content controls subscribe to a cancel request as their
 * containers are realized, and unsubscribe when containers are cleared or the view is disposed. A
 * one-way binding copies SubEditorViewModel from the view model onto the view.
 */
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Editor.Common.Command.IR;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR
{
    public sealed partial class RemotePickerView : ParentEditorPage
    {
        public RemotePickerViewModel? ViewModel => (RemotePickerViewModel?)DataContext;

        #region commands
        public ICommand DeleteCommand { get; }
        public ICommand ConfirmDeleteCommand { get; }
        #endregion

        /// <summary>
        /// Shared by every instance and built once in the static constructor, mapping the view's
        /// SubEditorViewModel to the view model's property of the same name.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<RemotePickerView, RemotePickerViewModel> BindingDescription;

        private SimpleOneWayBindingContext<RemotePickerView, RemotePickerViewModel>? _bindingContext;
        /// <summary>
        /// At most one item shows a delete confirmation at a time; this holds that item's content,
        /// or null.
        /// </summary>
        private DeletableListViewItemContent? _itemPendingDelete;

        static RemotePickerView()
        {
            var bindingDescription = new SimpleOneWayBindingDescription<RemotePickerView, RemotePickerViewModel>();
            bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
            BindingDescription = bindingDescription;
        }

        public RemotePickerView()
        {
            this.InitializeComponent();

            RemoteListView.SelectionChanged += ListViewSelectionChanged;
            RemoteListView.ContainerContentChanging += ListViewContainerContentChanging;
      
            DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
            ConfirmDeleteCommand = new MvxCommand<RemoteViewModel>(OnConfirmDelete);
        }

        protected override void InitializeBindings()
        {
            // The previous context is disposed before a new one is made, so calling
            // InitializeBindings again leaves only one binding context active.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<RemotePickerView, RemotePickerViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoteListView.SelectionChanged -= ListViewSelectionChanged;
                RemoteListView.ContainerContentChanging -= ListViewContainerContentChanging;

                // Only realized containers can be found here, because ContainerFromIndex returns
                // null for virtualized items.
                for (int i = 0; i < RemoteListView.Items.Count; i++)
                {
                    if (RemoteListView.ContainerFromIndex(i) is ListViewItem listViewItem &&
                        listViewItem.FindChild("RemoteContent") is DeletableListViewItemContent deletableListViewItemContent)
                    {
                        deletableListViewItemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                    }
                }

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises SelectionChanged again with no selected
            // item, which this check skips. Clearing the selection also lets the same row raise
            // SelectionChanged when it is clicked again.
            if (RemoteListView.SelectedItem is RemoteViewModel selectedRemote)
            {
                ViewModel!.Value = selectedRemote.Remote;
            }

            // Always deselect item
            RemoteListView.SelectedIndex = -1;
        }

        private void ListViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is not null)
            {
                if (args.ItemContainer.FindChild("RemoteContent") is DeletableListViewItemContent deletableListViewItemContent)
                {
                    // When the container no longer maps to an item, the handler is removed so that
                    // a reused container keeps no subscription.
                    if (RemoteListView.ItemFromContainer(args.ItemContainer) is not null)
                    {
                        deletableListViewItemContent.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                    }
                    else
                    {
                        deletableListViewItemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                    }
                }
            }
        }

        private void OnDeleteClicked(DeletableListViewItemContent? content)
        {
            // Cancel any pending delete
            CancelDeleteConfirmation();

            // The previous confirmation has been hidden above, so only this item now shows one.
            _itemPendingDelete = content;
            _itemPendingDelete!.ShowDeleteConfirmation();
        }

        /// <summary>
        /// The remote is deleted first, then Value is cleared if it equals the deleted remote, and
        /// then the confirmation is hidden.
        /// </summary>
        private void OnConfirmDelete(RemoteViewModel? remoteViewModel)
        {
            ViewModel!.DeleteRemoteCommand.Execute(remoteViewModel!);

            // Clear the current value when the deleted remote was the selected one
            if (ViewModel.Value is not null && ViewModel.Value.Equals(remoteViewModel!.Remote))
            {
                ViewModel.Value = null;
            }

            CancelDeleteConfirmation();
            _itemPendingDelete = null;
        }

        /// <summary>
        /// Returns false when nothing is pending; otherwise hides the confirmation, clears the
        /// field and returns true.
        /// </summary>
        private bool CancelDeleteConfirmation()
        {
            if (_itemPendingDelete == null)
            {
                return false;
            }

            _itemPendingDelete.CancelDeleteConfirmation();
            _itemPendingDelete = null;

            return true;
        }

        /// <summary>
        /// Raised by subscribed item content; it hides whichever confirmation is pending, which may
        /// not be the sender's.
        /// </summary>
        private void OnRequestCancelPendingDeletion(object? sender, EventArgs e)
        {
            CancelDeleteConfirmation();
        }
    }
}
