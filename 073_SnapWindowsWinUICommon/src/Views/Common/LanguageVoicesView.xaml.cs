using System;
using System.Windows.Input;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor;
using Microsoft.UI.Xaml.Controls;


namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class LanguageVoicesView : ParentEditorPage
    {
        public LanguageVoicesView()
        {
            InitializeComponent();

            // Event handlers are only called if items are clicked.
            VoicesListView.SelectionChanged += VoicesListViewSelectionChanged;

            // Event handler is called whenever a ListView item's state changes - this includes everything - including visibility.
            // Only need the handler if we need to do something when an item is created or destroyed.
            VoicesListView.ContainerContentChanging += VoicesListViewContainerContentChanging;
            
            DeleteCommand = new MvvmCross.Commands.MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
            ConfirmDeleteCommand = new MvvmCross.Commands.MvxCommand<VoiceMetaInfo>(OnConfirmDelete);
        }
        
        /// <summary>
        /// Casts DataContext, so this throws if the page's data context is any other type.
        /// </summary>
        public LanguageVoicesViewModel ViewModel => (LanguageVoicesViewModel)DataContext;
        public ICommand DeleteCommand { get; }
        public ICommand ConfirmDeleteCommand { get; }

        protected override void InitializeBindings()
        {
            // Disposing the earlier context first keeps a repeated InitializeBindings from leaving
            // two contexts pushing to this view.
            _bindingContext?.Dispose(); _bindingContext = null;
            _bindingContext = new Core.Common.SimpleOneWayBindingContext<LanguageVoicesView, LanguageVoicesViewModel>(this, ViewModel,
                BindingDescription, true);

            ViewModel.LanguageVoices.CollectionChanged -= OnCollectionChanged;
            ViewModel.LanguageVoices.CollectionChanged += OnCollectionChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                VoicesListView.SelectionChanged -= VoicesListViewSelectionChanged;
                VoicesListView.ContainerContentChanging -= VoicesListViewContainerContentChanging;

                ViewModel.LanguageVoices.CollectionChanged -= OnCollectionChanged;
                
                // Only realized rows have containers; ContainerFromIndex gives null for the rest,
                // and those are skipped.
                for (var i = 0; i < VoicesListView.Items.Count; i++)
                {
                    if (VoicesListView.ContainerFromIndex(i) is ListViewItem container)
                    {
                        if (container.FindChild("ListViewItemContent") is DeletableListViewItemContent itemContent)
                        {
                            itemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                        }
                    }
                }
                
                _bindingContext?.Dispose(); _bindingContext = null;
            }
            
            base.Dispose(disposing);
        }

        private void OnDeleteClicked(DeletableListViewItemContent listViewItem)
        {
            // Dismisses any other row's confirmation first, so only one row shows it.
            CancelDeleteConfirmation();
            _itemPendingDelete = listViewItem;
            _itemPendingDelete.ShowDeleteConfirmation();
        }

        /// <summary>
        /// The parameter comes from the row template's binding to its VoiceMetaInfo item.
        /// </summary>
        private void OnConfirmDelete(VoiceMetaInfo meta)
        {
            ViewModel.DeleteCommand.Execute(meta);
            CancelDeleteConfirmation();
        }
        
        /// <summary>
        /// Returns whether a confirmation was showing, so callers can tell a dismissing tap from an
        /// edit tap. At most one row is pending at a time.
        /// </summary>
        private bool CancelDeleteConfirmation()
        {
            var hadValue = _itemPendingDelete != null;
            _itemPendingDelete?.CancelDeleteConfirmation();
            _itemPendingDelete = null;
            return hadValue;
        }

        private void OnRequestCancelPendingDeletion(object? sender, EventArgs e)
        {
            CancelDeleteConfirmation();
        }
        
        private void VoicesListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VoicesListView.SelectedItem is not VoiceMetaInfo meta)
            {
                return;
            }
            
            var index = VoicesListView.SelectedIndex;
            if (VoicesListView.ContainerFromIndex(index) is not ListViewItem container)
            {
                return;
            }
            
            // A tap while a delete confirmation is showing only dismisses it; the editor opens
            // only when nothing was pending.
            var cancelled = CancelDeleteConfirmation();
            if (!cancelled)
            {
                ViewModel.EditCommand.Execute(meta);
            }
            
            // Clearing the selection lets the same row be tapped again. It raises SelectionChanged
            // once more with no selected item, which the type check above turns away.
            container.IsSelected = false;
        }

        private void VoicesListViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer == null)
            {
                return;
            }

            if (args.ItemContainer.FindChild("ListViewItemContent") is not DeletableListViewItemContent itemContent)
            {
                // If the ContentControl itself is removed from the tree then we will not be able to detect a change in
                // DataContext any longer, and the Visibility change won't matter as the control itself will be removed too.
                return;
            }

            var dataItem = VoicesListView.ItemFromContainer(args.ItemContainer);

            if (dataItem != null) // Don't know whether it helps to check this here, but it's recommended in MS's doc
            {
                itemContent.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
            }
            else
            {
                // If we're recycling this container for another element remember to unsubscribe, since the event handler
                // is an instance method that creates a chemical bond between itemContent and this instance of LanguageVoicesView.
                itemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
            }
        }

        private void OnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add or remove can move or recycle the pending row's container, so the
            // confirmation is dropped.
            CancelDeleteConfirmation();
            VoicesListView.EnableAddDeleteAnimation(e.Action);
        }

        private static readonly Core.Common.SimpleOneWayBindingDescription<LanguageVoicesView, LanguageVoicesViewModel>
                BindingDescription = new Core.Common.SimpleOneWayBindingDescription<LanguageVoicesView, LanguageVoicesViewModel>
                {
                        {v => v.SubEditorViewModel, vm => vm.SubEditorViewModel}
                };
        private Core.Common.SimpleOneWayBindingContext<LanguageVoicesView, LanguageVoicesViewModel>? _bindingContext;
        private DeletableListViewItemContent? _itemPendingDelete;
    }
}
