/*
 * Wraps a LanguageInfo as a selectable list item, exposing its keys and display names, an
 * IsSelected flag and a localized default tag for the default language. CompareTo puts the neutral
 * language model after every other item and orders the rest with CultureNameComparer, using each
 * item's target-language name. Localize refreshes the tag and the names that depend on the
 * culture.
 */
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using System.ComponentModel;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core.ViewModels.Common
{
    public class LanguageInfoItem : MvxNotifyPropertyChanged, ILocalizable, IComparable<LanguageInfoItem>
    {
        /// <summary>
        /// Fixed at construction and read by Localize to decide whether a default tag is shown.
        /// </summary>
        private readonly bool _isDefault;
        private readonly LanguageInfo _languageInfo;
        private string _defaultTag;
        private bool _isSelected;

        public LanguageInfoItem(LanguageInfo languageInfo, bool isDefault = false)
        {
            this._languageInfo = languageInfo;
            this._isDefault = isDefault;
            this.Localize();
        }

        public string LanguageKey => this._languageInfo.IsoLanguageKey;
        /// <summary>
        /// Takes the text before the first underscore, so "es_MX" gives "es". A key without an
        /// underscore is returned whole.
        /// </summary>
        public string TwoLetterIsoLanguageKey => this._languageInfo.IsoLanguageKey.Split('_')[0];
        public string TargetLanguageName => this._languageInfo.GetDisplayNameForTargetLanguage();
        /// <summary>
        /// Reads the current Strings culture on each get, which is why Localize raises its change.
        /// </summary>
        public string LocalizedLanguageName =>
            this._languageInfo.GetDisplayNameForLanguage(Strings.Culture.Name);

        public string DefaultTag
        {
            get => this._defaultTag;
            private set
            {
                if (string.Equals(this._defaultTag, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._defaultTag = value;
                this.RaisePropertyChanged(UI.DefaultTag);
            }
        }
        public LanguageSupport Supports => this._languageInfo.Supports;

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                this.RaisePropertyChanged(UI.IsSelected);
            }
        }

        public int CompareTo(LanguageInfoItem other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            // Any value sorts after null.
            if (other is null)
            {
                return 1;
            }
            // A neutral item sorts after any non-null item. This is tested before the other item's
            // key, so it takes precedence over the next check.
            if (string.Equals(this.LanguageKey, NeutralLanguageModel.NeutralLanguageModelName, StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            if (string.Equals(other.LanguageKey, NeutralLanguageModel.NeutralLanguageModelName, StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }

            // Need to return the result of a sort by name for actual values for
            // language
            // This method will give the comparer the appropriate value to
            // sort on
            return CultureNameComparer.SortByCulture(this.LanguageKey, other.LanguageKey,
                displayTextProvider: (languageKey) =>
                    {
                        // Maps a key back to a display name. A key whose ISO-conformed form equals
                        // this item's key gets this item's target name, and any other key gets the
                        // other item's.
                        return LanguageUtilities.ConformToIso(languageKey) == this.LanguageKey
                            ? this.TargetLanguageName
                            : other.TargetLanguageName;
                    }, Localizer.Instance.CurrentLocale);
        }

        public void Localize()
        {
            // Only an item built as the default gets a tag. Both names are re-raised because they
            // are computed from the culture.
            this.DefaultTag = this._isDefault ? Strings.DefaultWithParens : null;
            this.RaisePropertyChanged(nameof(this.TargetLanguageName));
            this.RaisePropertyChanged(nameof(this.LocalizedLanguageName));
        }

        /// <summary>
        /// The change notifications this item raises, one shared instance per property.
        /// </summary>
        private static class UI
        {
            public static readonly PropertyChangedEventArgs DefaultTag = new PropertyChangedEventArgs(nameof(LanguageInfoItem.DefaultTag));
            public static readonly PropertyChangedEventArgs IsSelected = new PropertyChangedEventArgs(nameof(LanguageInfoItem.IsSelected));
        }
    }
}
