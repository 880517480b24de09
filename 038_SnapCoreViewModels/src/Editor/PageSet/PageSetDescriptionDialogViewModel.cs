/*
 * Presents a page set's description in a text popover. It falls back to a stock string when the
 * description is null or empty, and offers a close command and an optional select command.
 */
using System;
using System.Windows.Input;
using MvvmCross.Commands;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet;

public sealed class PageSetDescriptionDialogViewModel : TextPopoverViewModel
{
    public PageSetDescriptionDialogViewModel(NewPageSetItemInfo pageSetItemInfo, Action onClose)
        : this(pageSetItemInfo.Descriptor, !string.IsNullOrEmpty(pageSetItemInfo?.Descriptor?.Description) ? pageSetItemInfo.Descriptor.Description : Strings.NoDescriptionAvailable, onClose)
    {
        PageSetItemInfo = pageSetItemInfo;
    }

    public PageSetDescriptionDialogViewModel(IPageSetDescriptor pageSetDescriptor, Action onClose)
        : this(pageSetDescriptor, !string.IsNullOrEmpty(pageSetDescriptor.Description) ? pageSetDescriptor.Description : Strings.NoDescriptionAvailable, onClose)
    {
    }

    public PageSetDescriptionDialogViewModel(IPageSetDescriptor pageSetDescriptor, string text, Action onClose, Action onSelected = null)
        : base(text, onClose)
    {
        Descriptor = pageSetDescriptor;
        CloseCommand = new MvxCommand(Close);

        // SelectedCommand stays null unless onSelected is given, so no select action is bound by
        // default.
        if (onSelected != null)
        {
            SelectedCommand = new MvxCommand(onSelected);
        }
    }


    public NewPageSetItemInfo PageSetItemInfo { get; }

    public IPageSetDescriptor Descriptor { get; }

    public ICommand CloseCommand { get; }

    public ICommand SelectedCommand { get; }
}
