/*
 * Code-behind for the page set scan group settings list. It reorders scan groups after a drag,
 * clears list selection right after it happens, and, once the list loads, collapses every group's
 * audio cue when any type label is cut off. Drag results and the collapse go to the view model
 * taken from DataContext. Dispose unhooks the three list handlers and disposes the list's child
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public sealed partial class PageSetScanGroupSettingsView
    {
        public PageSetScanGroupSettingsView()
        {
            InitializeComponent();
            ScanGroupListView.DragItemsCompleted += this.DragItemsCompleted;
            ScanGroupListView.SelectionChanged += this.ListViewSelectionChanged;
            ScanGroupListView.Loaded += this.OnListViewLoaded;
        }

        /// <summary>
        /// Cast on every access, so it throws if DataContext is set to another type.
        /// </summary>
        public PageSetScanGroupSettingsViewModel ViewModel => (PageSetScanGroupSettingsViewModel)this.DataContext;

        private void DragItemsCompleted(ListViewBase sender, DragItemsCompletedEventArgs args)
        {
            if (sender?.Items == null)
            {
                return;
            }

            // Only groups whose 1-based ScanOrder differs from their new position are sent. For
            // example, dragging the group with order 3 to the top yields (it,1), (old 1,2), (old
            // 2,3). The list is passed on even when empty.
            var info = new List<Tuple<PageSetScanGroup, int>>();
            for (var i = 0; i < sender.Items.Count; i++)
            {
                var groupInfo = sender.Items[i] as PageSetScanGroupInfo;
                if (groupInfo != null && groupInfo.ScanOrder != i + 1)
                {
                    info.Add(new Tuple<PageSetScanGroup, int>(groupInfo.PageSetScanGroup, i + 1));
                }
            }
            ViewModel.UpdateScanGroupOrder(info);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset selected item after action is triggered
            if (ScanGroupListView.SelectedItem is not PageSetScanGroupInfo) return;
            var selected = ScanGroupListView.SelectedIndex;
            // A virtualized item with no realized container is left selected.
            if (ScanGroupListView.ContainerFromIndex(selected) is not ListViewItem container) return;
            container.IsSelected = false;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                ScanGroupListView.DragItemsCompleted -= this.DragItemsCompleted;
                ScanGroupListView.SelectionChanged -= this.ListViewSelectionChanged;
                ScanGroupListView.Loaded -= this.OnListViewLoaded;

                if (ScanGroupListView != null)
                {
                    // Children with the custom disposal are excluded from the IDisposable pass
                    // below, so none is disposed both ways.
                    var children = ScanGroupListView.GetChildren<IUnconventionalDisposable>();
                    foreach(var child in children)
                    {
                        child.UnconventionalDispose();
                    }
                    foreach(var child in ScanGroupListView.GetChildren<IDisposable>().Except(children))
                    {
                        child.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        private void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
            CollapseAudioCuesIfNecessary();
        }

        private void CollapseAudioCuesIfNecessary()
        {
            var shouldCollapse = false;
            // Stops at the first trimmed TypeLabel, since one is enough to collapse all groups.
            foreach (var item in ScanGroupListView.Items)
            {
                var textBlock = ScanGroupListView.ContainerFromItem(item).FindChild("TypeLabel") as TextBlock;
                if (textBlock != null && textBlock.IsTextTrimmed)
                {
                    shouldCollapse = true;
                    break;
                }
            }

            if (shouldCollapse)
            {
                // Changes view-model items rather than containers, so off-screen groups collapse
                // too.
                foreach (var info in this.ViewModel.PageSetScanGroupInfos)
                {
                    info.AudioCueExpanded = false;
                }
            }
        }
    }
}
