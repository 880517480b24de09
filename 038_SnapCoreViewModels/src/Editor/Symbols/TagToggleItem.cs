/*
 * A checkbox row for one tag. IsChecked is read once from the user's saved tags through
 * TagSettingsUpdater and then cached. Setting it stores the new value and passes it to the
 * updater. Label shows four age and gender tag names through localization keys and any other tag
 * under its own name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MvvmCross.ViewModels;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public class TagToggleItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// May be null; then the tag reads as unchecked and a change only updates the local value.
        /// </summary>
        private readonly TagSettingsUpdater _settingsUpdater;

        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();

        /// <summary>
        /// Null means the saved tags have not been read yet; the first get fills it.
        /// </summary>
        private bool? _isChecked;

        public TagToggleItem(Tag tag, TagSettingsUpdater settingsUpdater)
        {
            _settingsUpdater = settingsUpdater;
            TagItem = tag;
        }

        public Tag TagItem { get; }

        public bool IsChecked
        {
            get
            {
                if (_isChecked != null)
                {
                    return _isChecked.Value;
                }
                var tags = _settingsUpdater?.GetTags(_userService) ?? new System.Collections.Generic.List<Tag>();
                // Each saved tag is compared with the string made from TagItem through Tag's
                // string conversion.
                _isChecked = tags.Any(str => str.Equals((string)TagItem));
                return _isChecked.Value;
            }

            set
            {
                // Reading IsChecked here loads the saved state first, so setting the same value
                // makes no Update call and raises no notice.
                if (IsChecked == value)
                {
                    return;
                }
                _isChecked = value;
                _settingsUpdater?.Update(TagItem, _isChecked.Value);
                RaisePropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// The keys are upper case; Label upper-cases TagName before looking it up, so "Female"
        /// also matches.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> TagNameToLocalizationKey = new()
        {
            { "ADULT", "VoiceAge_Adult" },
            { "CHILD", "VoiceAge_Child" },
            { "FEMALE", "VoiceGender_Female" },
            { "MALE", "VoiceGender_Male" }
        };

        /// <summary>
        /// Returns the tag name, localized for age and gender tags.
        /// </summary>
        public string Label
        {
            get
            {
                if (TagItem.TagName == null)
                {
                    return string.Empty;
                }
                // For age and gender tags returns the localized value.
                if (TagNameToLocalizationKey.TryGetValue(TagItem.TagName.ToUpper(), out var localizationKey))
                {
                    // Example: "child" becomes "CHILD", which maps to "VoiceAge_Child" and is
                    // localized for Strings.Culture.
                    return Localizer.Instance.Localize(localizationKey, Strings.Culture);
                }
                return TagItem.TagName;
            }
        }

        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Lets a row be used where a Tag is expected; it expects a non-null item.
        /// </summary>
        public static implicit operator Tag(TagToggleItem? item)
        {
            return item!.TagItem;
        }
    }
}
