/*
 * Wraps a page set descriptor as a picker item. Title and Description read the descriptor on each
 * access, while the timestamp text, images, group language code and info command are fixed at
 * construction. ShowInfoCommand passes this item to the supplied callback.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MvvmCross.Commands;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    // This data type is meant for editing the name and description of a PageSetDescriptor
    // This type does not listen to changes in the underlying PageSetDescriptor
    [AddINotifyPropertyChangedInterface]
    public class NewPageSetItemInfo
    {
        private readonly IPageSetDescriptor _pageSetDescriptor;

        public NewPageSetItemInfo(IPageSetDescriptor pageSetDescriptor, IBritezaImage infoImage, IBritezaImage checkmarkImage, bool showTimestamp, string groupIsoLanguageCode, Action<NewPageSetItemInfo> onShowInfo)
        {
            _pageSetDescriptor = pageSetDescriptor;
            InfoImage = infoImage;
            CheckmarkImage = checkmarkImage;
            // Converted to local time and formatted with the general short date-time pattern of
            // the culture in effect at construction, so it does not follow later culture changes.
            TimestampText = pageSetDescriptor.TimestampUtc.ToLocalTime().ToString("g");
            GroupIsoLanguageCode = groupIsoLanguageCode;
            ShowTimestamp = showTimestamp;

            // The callback is invoked only when the command executes, so a null callback fails
            // then rather than here.
            ShowInfoCommand = new MvxCommand(() => { onShowInfo(this); });
        }

        public IPageSetDescriptor Descriptor => _pageSetDescriptor;
        public string Title => _pageSetDescriptor.FriendlyName;
        public string Description => _pageSetDescriptor.Description;
        public string TimestampText { get; }
        public bool ShowTimestamp { get; }
        public string GroupIsoLanguageCode { get; }
        public IMvxCommand ShowInfoCommand { get; }
        public IBritezaImage InfoImage { get; }
        public IBritezaImage CheckmarkImage { get; }
    }
}
