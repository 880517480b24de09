/*
 * A wizard page that shows a searchable package list, passes a tapped package to the view model's
 * Select, and manages inline delete confirmations on the rows. The constructor wires the search
 * box, the list and the delete command, and UnconventionalDispose unhooks the same handlers. Row
 * contents are subscribed to their cancel request when their container holds an item, and
 * unsubscribed when it holds none. A visible pending confirmation is cancelled before another is
 * shown, and a tap that cancels one is not taken as a selection.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using MvvmCross.Commands;
using MvvmCross.WeakSubscription;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor;
using WinRT;

namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport
{
    public sealed partial class ImportPackagePickerView : global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.WizardPageBase
    {
        /// <summary>
        /// The explicit cast yields null when DataContext is null and throws when DataContext is
        /// any other type.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.ImportExport.ImportPackagePickerViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.ImportExport.ImportPackagePickerViewModel)DataContext;

        public IMvxCommand DeleteCommand { get; }
        readonly PointerEventHandler _searchTermPointerReleasedHandler;

        public ImportPackagePickerView()
        {
            InitializeComponent();
            SearchTerm.QuerySubmitted += OnQuerySubmitted;
            // The delegate is kept in a field so that RemoveHandler in UnconventionalDispose
            // removes the same instance that was added.
            _searchTermPointerReleasedHandler = OnSearchTermPointerReleased;
            // Passing true for handledEventsToo lets this handler run even when the box's inner
            // controls have already marked the pointer release as handled.
            SearchTerm.AddHandler(PointerReleasedEvent, _searchTermPointerReleasedHandler, true);
            PackageListView.SelectionChanged += PackageListViewSelectionChanged;
            PackageListView.ContainerContentChanging += OnContainerContentChanging;
            DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                SearchTerm.RemoveHandler(PointerReleasedEvent, _searchTermPointerReleasedHandler);
                SearchTerm.QuerySubmitted -= OnQuerySubmitted;
                PackageListView.SelectionChanged -= PackageListViewSelectionChanged;
                PackageListView.ContainerContentChanging -= OnContainerContentChanging;
                // Only realized rows have containers; ContainerFromIndex gives null for the
                // others, so they fail the pattern test and are skipped.
                for (int i = 0; i < PackageListView.Items.Count; i++)
                {
                    if (PackageListView.ContainerFromIndex(i) is ListViewItem listViewItem &&
                        listViewItem.FindChild("ListViewItemContent") is DeletableListViewItemContent deletableListViewItemContent)
                    {
                        deletableListViewItemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                    }
                }
            }
            base.UnconventionalDispose(disposing);
        }

        private void OnQuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (sender is AutoSuggestBox box)
            {
                TextControlHelper.LoseFocusFrom(box);
            }
        }

        void PackageListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If this change closed an open confirmation, the tap only dismisses it and no package
            // is selected.
            if (!CancelDeleteConfirmation() &&
                PackageListView.SelectedItem is PackageInfoItem packageInfoItem)
            {
                ViewModel.Select(packageInfoItem);
            }
            // Clearing the selection lets the same row be tapped again; the SelectionChanged this
            // raises has no PackageInfoItem selected, so it selects nothing.
            PackageListView.SelectedIndex = -1;
        }

        void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is ListViewItem listViewItem &&
                listViewItem.FindChild("ListViewItemContent") is DeletableListViewItemContent deletableListViewItemContent)
            {
                // A container with no item is being cleared for reuse, so its content stops
                // sending cancel requests here.
                if (PackageListView.ItemFromContainer(args.ItemContainer) is not null)
                {
                    deletableListViewItemContent.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                }
                else
                {
                    deletableListViewItemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                }
            }
        }

        void OnRequestCancelPendingDeletion(object sender, EventArgs e)
        {
            CancelDeleteConfirmation();
        }

        /// <summary>
        /// Stops at the first visible row with a pending delete and returns true; false means
        /// nothing was pending.
        /// </summary>
        private bool CancelDeleteConfirmation()
        {
            foreach (var deletableListViewItemContent in PackageListView.GetChildren<DeletableListViewItemContent>())
            {
                if (deletableListViewItemContent.Visibility is Visibility.Visible &&
                    deletableListViewItemContent.PendingDelete)
                {
                    deletableListViewItemContent.CancelDeleteConfirmation();
                    return true;
                }
            }
            return false;
        }

        void OnDeleteClicked(DeletableListViewItemContent content)
        {
            CancelDeleteConfirmation();
            // A null argument still closes any open confirmation but shows no new one.
            content?.ShowDeleteConfirmation();
        }

        private void OnSearchTermPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            global::Snap.Windows.WinUI.Common.Views.Common.TextControlHelper.TryShowInputPane(SearchTerm);
        }
    }
}
