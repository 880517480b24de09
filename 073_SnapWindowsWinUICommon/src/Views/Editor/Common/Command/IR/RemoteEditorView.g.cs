using System;
using Microsoft.UI.Xaml.Controls;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR
{
    public sealed partial class RemoteEditorView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
        DeletableListViewItemContent _itemPendingDelete;

        public RemoteEditorView()
        {
            this.InitializeComponent();
            RemoteButtonListView.ContainerContentChanging += OnRemoteButtonListViewContainerContentChanging;

            DeleteCommand = new global::MvvmCross.Commands.MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
            ConfirmDeleteCommand = new global::MvvmCross.Commands.MvxCommand<global::Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonViewModel>(OnConfirmDelete);
        }

        public global::Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteEditorViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteEditorViewModel)DataContext;

        public System.Windows.Input.ICommand DeleteCommand { get; }
        public System.Windows.Input.ICommand ConfirmDeleteCommand { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoteButtonListView.ContainerContentChanging -= OnRemoteButtonListViewContainerContentChanging;
                for (int i = 0; i < RemoteButtonListView.Items.Count; i++)
                {
                    if (RemoteButtonListView.ContainerFromIndex(i) is not ListViewItem listViewItem)
                    {
                        continue;
                    }

                    if (listViewItem.FindChild("RemoteButtonContent") is not DeletableListViewItemContent content)
                    {
                        continue;
                    }
                    
                    content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                }
            }
            base.Dispose(disposing);
        }

        private void OnDeleteClicked(DeletableListViewItemContent content)
        {
            CancelDeleteConfirmation();
            _itemPendingDelete = content;
            _itemPendingDelete.ShowDeleteConfirmation();
        }

        private void OnConfirmDelete(global::Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonViewModel remoteButtonViewModel)
        {
            ViewModel.DeleteButtonCommand.Execute(remoteButtonViewModel);
            CancelDeleteConfirmation();
            _itemPendingDelete = null;
        }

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
        
        //Cancel delete confirmation when user performs action upon any other Remote View option.
        private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
        {
            CancelDeleteConfirmation();
        }

        private void OnRemoteButtonListViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer != null)
            {
                if (args.ItemContainer.FindChild("RemoteButtonContent") is DeletableListViewItemContent content)
                {
                    if (RemoteButtonListView.ItemFromContainer(args.ItemContainer) != null)
                    {
                        content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                        return;
                    }
                    
                    content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                }
            }
        }
    }
}
