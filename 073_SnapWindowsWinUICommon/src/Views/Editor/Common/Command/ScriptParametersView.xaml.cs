/*
 * Code-behind for a list of script lines: selecting a line opens it for editing, deleting a line
 * takes two steps with a confirmation shown on the item, and lines can be reordered by dragging.
 * One field remembers the single item whose delete confirmation is open. A new delete click, a
 * selection, any change to the line collection and an item's cancel request all close it through
 * one shared helper. Cancel-request handlers are attached and detached as list containers gain or
 * lose items, and are detached from realized containers on dispose.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;


namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    public sealed partial class ScriptParametersView
    {        
        /// <summary>
        /// Item whose delete confirmation is open; null when none is open, so at most one
        /// confirmation is visible at a time.
        /// </summary>
        private DeletableListViewItemContent _itemPendingDelete;

        public ScriptParametersView()
        {
            InitializeComponent();

            // Handle list view item selected events to allow for editing script line
            ScriptListView.SelectionChanged += ListViewSelectionChanged;

            // Handle list view item to allow for script line deletion
            ScriptListView.ContainerContentChanging += ListViewContainerContentChanging;

            DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
            ConfirmDeleteCommand = new MvxCommand<ScriptLineItem>(OnConfirmDelete);  
            
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            ReorderImage = resourceService.GetImage("reorder_lines.emf");
        }

        /// <summary>
        /// The cast throws if DataContext holds another type and yields null when DataContext is
        /// null.
        /// </summary>
        public ScriptParametersViewModel ViewModel => (ScriptParametersViewModel)DataContext;

        public IBritezaImage ReorderImage { get; }

        public ICommand DeleteCommand { get; }

        public ICommand ConfirmDeleteCommand { get; }

        protected override void InitializeBindings()
        {
            // Any add, remove or move of script lines closes an open confirmation, so it never
            // survives a change to the list.
            ViewModel.ScriptLines.CollectionChanged += OnScriptLinesCollectionChanged;
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);            
            TitleListItem.HandleFocus(FocusState.Programmatic);
        }

        protected override void Dispose(bool disposing)          
        {
            if (disposing)
            {
                ScriptListView.SelectionChanged -= ListViewSelectionChanged;
                ScriptListView.ContainerContentChanging -= ListViewContainerContentChanging;

                // Only realized containers are visited, because ContainerFromIndex returns null
                // for items without a container.
                for (int i = 0; i < ScriptListView.Items.Count; ++i)
                {
                    if (ScriptListView.ContainerFromIndex(i) is ListViewItem container)
                    {
                        if (container.FindChild("ScriptItemContent") is DeletableListViewItemContent listViewItem)
                        {
                            listViewItem.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns true only when a confirmation was open and has now been closed. The selection
        /// handler uses this to tell whether a tap was used up by the dismissal.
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

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ScriptListView.SelectedItem is not ScriptLineItem scriptLine)
            {
                return;
            }

            if (!CancelDeleteConfirmation() && ViewModel.EditLine.CanExecute(scriptLine))
            {
                ViewModel.EditLine.Execute(scriptLine);
            }

            // Clearing the selection lets the same line be selected again. It raises
            // SelectionChanged again with no selected item, which the check at the top returns
            // from.
            ScriptListView.SelectedIndex = -1;
        }

        private void ListViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is not null)
            {
                if (args.ItemContainer.FindChild("ScriptItemContent") is DeletableListViewItemContent listViewItem)
                {
                    // Containers are reused. One that now holds an item gets the handler, and one
                    // emptied of its item loses it.
                    if (ScriptListView.ItemFromContainer(args.ItemContainer) != null)
                    {
                        listViewItem.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                    }
                    else
                    {
                        listViewItem.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                    }
                }
            }
        }

        private void OnDeleteClicked(DeletableListViewItemContent listViewItem)
        {
            // Closes any other item's confirmation before this one opens.
            CancelDeleteConfirmation();

            _itemPendingDelete = listViewItem;

            _itemPendingDelete.ShowDeleteConfirmation();
        }

        private void OnConfirmDelete(ScriptLineItem scriptLineItem)
        {
            if (ViewModel.RemoveLine.CanExecute(scriptLineItem))
            {
                ViewModel.RemoveLine.Execute(scriptLineItem);
                // The field is cleared only when removal ran. If CanExecute is false, the
                // confirmation stays open.
                _itemPendingDelete = null;
            }
        }

        private void DragItemStarting(object sender, DragItemsStartingEventArgs e)
        {
            // Dragging is cancelled when the list has zero or one items, since there is nothing to
            // reorder.
            if (ScriptListView.Items is null || ScriptListView.Items.Count <= 1)
            {
                e.Cancel = true;
                return;
            }

            // A first dragged item that is not a ScriptLineItem is not cancelled here.
            if (e.Items.FirstOrDefault() is not ScriptLineItem scriptLine)
            {
                return;
            }

            if (!scriptLine.CanReorder)
            {
                e.Cancel = true;
            }
        }

        private void OnScriptLinesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CancelDeleteConfirmation();
        }

        /// <summary>
        /// A request from any attached item closes whichever confirmation is pending, not just that
        /// item's own.
        /// </summary>
        private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
        {
            CancelDeleteConfirmation();
        }
    }
}
