/*
 * Shared handlers for voice picker list views. They mark the current voice's item with a check
 * icon and an accent border, and they turn a list selection into either setting the view model's
 * voice or following a link. They also coordinate inline delete confirmations: a tap first
 * dismisses any open confirmation, and each call cancels at most one. The cancel-request event of
 * each item is subscribed as its container is bound, and unsubscribed when the container holds no
 * item or through UnhookDeletableListViewItemEvents.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Tts;
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public static class VoicePickerCommonImpl
{
    /// <summary>
    /// Matches by IsEquivalent rather than by reference. Returns null when the voice is absent or
    /// its container is not realized, because ContainerFromIndex yields null for virtualized items.
    /// </summary>
    public static ListViewItem? FindItemByValue(TtsVoiceInfo voice, ListViewBase voicePickerList)
    {
        if (voicePickerList.Items == null) return null;

        var itemList = voicePickerList.Items.ToList();
        // Only installed-voice entries can match; link entries never do.
        var index = itemList.FindIndex(item => item is InstalledVoicePickerItemInfo info && info.AsTtsVoiceInfo().IsEquivalent(voice));
        if (index < 0) return null;

        return voicePickerList.ContainerFromIndex(index) as ListViewItem;
    }

    public static void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
    {
        if (listViewItem == null) return;

        //hide checkbox on all items, and only show it on the one that is selected (e.g. the default voice)
        if (listViewItem.FindChild("CheckIcon") is SymbolIcon checkIcon)
        {
            checkIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        if (listViewItem.FindChild("CardBorder") is Microsoft.UI.Xaml.Controls.Border border)
        {
            // The selected item takes the accent brush and the others revert to the default item
            // border brush. If the key is missing from the application resources, the border is
            // left as it was.
            var borderResourceKey = visible ? "BritezaAccentBrush" : "BritezaListViewItemBorder";
            if (Application.Current.Resources[borderResourceKey] is Microsoft.UI.Xaml.Media.Brush brush)
            {
                border.BorderBrush = brush;
            }
        }
    }
    
    public static void SetCheckVisibility(TtsVoiceInfo selectedVoice, ListViewBase voicePickerList, bool visible)
    {
        var selectedItem = FindItemByValue(selectedVoice, voicePickerList);
        SetCheckVisibility(selectedItem, visible);
    }

    public static void OnSelectionChanged(
        object sender, 
        SelectionChangedEventArgs e,
        ListView voicePickerList,
        VoicePickerViewModel viewModel)
    {
        // A tap while a delete confirmation is open only dismisses that confirmation, so the
        // tapped entry is neither applied nor opened.
        var pendingDeletionCanceled = CancelDeleteConfirmation(voicePickerList);
        if (!pendingDeletionCanceled)
        {
            var item = voicePickerList.SelectedItem;
            if (item is InstalledVoicePickerItemInfo voiceInfo)
            {
                viewModel.Value = voiceInfo.AsTtsVoiceInfo();
                // Clearing the selection means that picking the same entry again still raises
                // SelectionChanged. The re-raised event finds nothing selected and falls through.
                voicePickerList.SelectedIndex = -1;
                return;
            }
            if (item is LinkVoicePickerItemInfo linkInfo)
            {
                // this handles the behavior of opening the another browser window, rather than
                // selecting the list item
                linkInfo.Select();
            }
        }
        // Also reached after a cancelled deletion and for link or other entries, so that no entry
        // stays visibly selected.
        voicePickerList.SelectedIndex = -1;
    }
    
    public static void OnContainerContentChanging(
        ListViewBase sender,
        ContainerContentChangingEventArgs args,
        TtsVoiceInfo selectedVoice)
    {
        var listViewItem = args.ItemContainer as ListViewItem;
        // Link entries and other non-installed items get no check mark and no deletion wiring.
        if (args.Item is not InstalledVoicePickerItemInfo voiceInfo)
        {
            return;
        }

        var isSelected = voiceInfo.AsTtsVoiceInfo().IsEquivalent(selectedVoice);
        SetCheckVisibility(listViewItem, isSelected);
        if (listViewItem?.FindChild("ListViewItemContent") is DeletableListViewItemContent customListViewItem)
        {
            // A non-null item means the container currently holds data, so the cancel handler is
            // attached; otherwise it is detached.
            if (sender.ItemFromContainer(args.ItemContainer) != null)
            {
                customListViewItem.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
            }
            else
            {
                customListViewItem.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
            }
        }
    }

    /// <summary>
    /// Visits only realized containers, because ContainerFromIndex returns null for the others, and
    /// those containers keep no handler from this loop.
    /// </summary>
    public static void UnhookDeletableListViewItemEvents(ListView voicePickerList)
    {
        for (var i = 0; i < voicePickerList.Items.Count; i++)
        {
            if (voicePickerList.ContainerFromIndex(i) is ListViewItem listViewItem &&
                listViewItem.FindChild("ListViewItemContent") is DeletableListViewItemContent customListViewItem)
            {
                customListViewItem.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
            }
        }
    }
    
    /// <summary>
    /// Raised by an item's content. Walks up to the owning list and dismisses whichever
    /// confirmation is pending there.
    /// </summary>
    private static void OnRequestCancelPendingDeletion(object? sender, EventArgs e)
    {
        var listViewItemContent = sender as DeletableListViewItemContent;
        if (listViewItemContent is null)
        {
            return;
        }
        
        var listView = listViewItemContent.FindAncestor<ListViewBase>();
        if (listView is null)
        {
            return;
        }

        CancelDeleteConfirmation(listView);
    }

    public static void OnDeleteClicked(
        ListViewBase voicePickerList,
        DeletableListViewItemContent? content)
    {
        // Closes any other open confirmation first, so only the clicked item's confirmation is
        // shown.
        CancelDeleteConfirmation(voicePickerList);
        content?.ShowDeleteConfirmation();
    }
    
    /// <summary>
    /// Returns true after cancelling the first visible item that has a pending delete. False means
    /// no confirmation was open, and callers then handle the tap normally.
    /// </summary>
    private static bool CancelDeleteConfirmation(ListViewBase voicePickerList)
    {
        foreach (var item in voicePickerList.GetChildren<DeletableListViewItemContent>())
        {
            if (item.Visibility == Visibility.Visible && item.PendingDelete)
            {
                item.CancelDeleteConfirmation();
                return true;
            }
        }
        return false;
    }
}
