/*
 * Code-behind for a list of installed symbol sets whose items use a delete-confirmation step. The
 * constructor hooks the list's item-click and container-recycling events. As containers are
 * filled, each item's content gets a handler for its own cancel request; the handler is removed
 * when the container holds no item. Clicking an item or receiving its cancel request closes the
 * pending confirmation, and Dispose detaches all these handlers.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;
using WinRT;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public sealed partial class SystemSettingsSymbolSetsView
{
    public SystemSettingsSymbolSetsView()
    {
        InitializeComponent();
        // ItemClick will be used to cancel a delete confirmation.
        InstalledSymbolList.ItemClick += InstalledSymbolList_OnItemClick;
        InstalledSymbolList.ContainerContentChanging +=
            InstalledSymbolList_ContainerContentChanging;
    }

    /// <summary>
    /// A null DataContext yields null here; a DataContext of another type makes the cast throw.
    /// </summary>
    public SystemSettingsSymbolSetsViewModel ViewModel => (SystemSettingsSymbolSetsViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribe from ListView events.
            InstalledSymbolList.ItemClick -= InstalledSymbolList_OnItemClick;
            InstalledSymbolList.ContainerContentChanging -=
                InstalledSymbolList_ContainerContentChanging;
            // Items.Count covers every item, but only realized items have a container, so
            // ContainerFromIndex returns null for the others and they are skipped.
            var listViewChildCount = InstalledSymbolList.Items.Count;
            for (var i = 0; i < listViewChildCount; ++i)
            {
                // Container will come and go as the ListView recycles them.
                if (InstalledSymbolList.ContainerFromIndex(i) is not ListViewItem container)
                {
                    continue;
                }

                // Look for our ListView item content child.
                if (container.FindChild("ListViewItemContent") is DeletableListViewItemContent content)
                {
                    content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                }
            }
        }

        // The base dispose runs in both cases, after the list handlers are detached.
        base.Dispose(disposing);
    }

    // Clicking an item cancels its pending delete confirmation.
    private void InstalledSymbolList_OnItemClick(object sender, ItemClickEventArgs e)
    {
        (InstalledSymbolList.ContainerFromItem(e.ClickedItem) as ListViewItem)?.ContentTemplateRoot.
            As<DeletableListViewItemContent>()?.CancelDeleteConfirmation();
    }

    private void InstalledSymbolList_ContainerContentChanging(ListViewBase sender,
        ContainerContentChangingEventArgs args)
    {
        // The content is found by its element name inside the container; containers without that
        // child are ignored.
        var content = (args.ItemContainer as ListViewItem)?.FindChild("ListViewItemContent")
            as DeletableListViewItemContent;
        if (content != null)
        {
            // Only for non-placeholder items.
            if (InstalledSymbolList.ItemFromContainer(args.ItemContainer) != null)
            {
                content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                return;
            }

            content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
        }
    }

    /// <summary>
    /// Static, so it keeps no reference to this view; a sender of any other type is ignored.
    /// </summary>
    private static void OnRequestCancelPendingDeletion(object? sender, EventArgs e)
    {
        (sender as DeletableListViewItemContent)?.CancelDeleteConfirmation();
    }
}
