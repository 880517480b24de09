/*
 * Picker row that shows localized link text and runs a callback when selected. The text comes from
 * an ILocalizedTextProvider, either passed in or built from a key, and Localize reads it again.
 */
using Snap.Core.Locale;

using System;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public sealed class LinkVoicePickerItemInfo : VoicePickerItemInfoBase
    {
        private readonly ILocalizedTextProvider _localizer;
        private readonly Action? _onSelected;

        public LinkVoicePickerItemInfo(string linkTextKey, Action? onSelected)
        {
            _localizer = new DefaultLocalizedTextProvider(linkTextKey);
            _onSelected = onSelected;

            // Called in both constructors so LinkText is set before first display.
            Localize();
        }

        public LinkVoicePickerItemInfo(ILocalizedTextProvider localizer, Action? onSelected)
        {
            _localizer = localizer;
            _onSelected = onSelected;

            Localize();
        }

        public override VoicePickerItemType Type => VoicePickerItemType.Link;
        public string? LinkText { get; private set; }

        public override void Localize()
        {
            LinkText = _localizer.GetLocalizedText();
        }

        public void Select()
        {
            // With no callback, selecting does nothing.
            _onSelected?.Invoke();
        }
    }
}
