using MvvmCross.Commands;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Groups languages into fully and partly supported lists and keeps SelectedLanguage and the
    /// base Value in step, whichever side changes.
    /// </summary>
    public class LanguagePickerViewModel : LocalizablePropertyViewModel<string>
    {
        private readonly Action _onValueSelected;
        private bool _baseValuePropertyWasSetDirectly;
        private LanguageInfoItem _selectedItem;
        private LanguageGroupingDescriptionViewModel _groupDescriptionViewModel;

        /// <summary>
        /// Plain codes are all treated as fully supported, with no default. Their group still
        /// depends on the app locales.
        /// </summary>
        public LanguagePickerViewModel(
            object ownerInstance,
            string propertyName,
            IEnumerable<string> isoLanguageCodes,
            string titleKey,
            string parentTitleKey,
            Action onValueSelected = null)
            : this(ownerInstance, propertyName, isoLanguageCodes.Select(lang => new LanguageInfo(lang, LanguageSupport.All)),
                titleKey, parentTitleKey, null, onValueSelected) { }

        public LanguagePickerViewModel(
            object ownerInstance,
            string propertyName,
            IEnumerable<LanguageInfo> languages,
            string titleKey,
            string parentTitleKey,
            string defaultLanguageKey = null,
            Action onValueSelected = null)
            : base(ownerInstance, propertyName, titleKey, parentTitleKey)
        {

            this._onValueSelected = onValueSelected;

            // convert to something that gives us what we need
            if (defaultLanguageKey != null)
            {
                // The default match is an exact, case-sensitive key comparison. If no key matches,
                // no item gets the default tag.
                this.LanguageOptions = languages.Select(lang => new LanguageInfoItem(lang, lang.IsoLanguageKey == defaultLanguageKey))
                    .ToList();
            }
            else
            {
                // convert each iso key to a language option
                this.LanguageOptions = languages
                    .Select(lang => new LanguageInfoItem(lang))
                    .ToList();
            }

            // Groups are built once from LanguageOptions, which never changes afterwards.
            this.GroupedLanguageOptions = this.SortLanguageOptions();

            // we are setting first here because it is the 'start' value
            // selected item
            this._selectedItem = this.LanguageOptions.FirstOrDefault(
                language => string.Equals(language.LanguageKey, this.Value, StringComparison.OrdinalIgnoreCase));
            // The starting item is set on the field, not through SelectedLanguage, so Value is not
            // written back and the selection callback does not fire. Matching ignores case; with
            // no match, nothing is selected.
            if (this._selectedItem != null)
            {
                this._selectedItem.IsSelected = true;
            }

            // perform some actions on selecting a language
            this.SelectLanguageCommand = new MvxCommand<LanguageInfoItem>((value) =>
            {
                this.SelectedLanguage = value;
            });

            // localize the title
            this.Localize();

            // if we set Value after here, we want to update our SelectedLanguage too
            this._baseValuePropertyWasSetDirectly = true;
        }

        public IMvxCommand SelectLanguageCommand { get; }

        public LanguageInfoItem SelectedLanguage
        {
            get => this._selectedItem;

            set
            {
                if (Equals(this._selectedItem, value))
                {
                    return;
                }

                // The old item is cleared before the new one is marked, so at most one option
                // shows as selected.
                if (this._selectedItem != null)
                {
                    this._selectedItem.IsSelected = false;
                }

                // save values and update UI
                this._selectedItem = value;
                this.RaisePropertyChanged(UI.SelectedLanguage);
                if (this._selectedItem != null)
                {
                    this._selectedItem.IsSelected = true;
                }

                // set base value without updating SelectedLanguage
                this._baseValuePropertyWasSetDirectly = false;
                // A null selection writes null into Value.
                this.Value = this._selectedItem?.LanguageKey;

                // if we set value directly in the midst of this, we want to update
                // the SelectedLanguage too
                this._baseValuePropertyWasSetDirectly = true;
            }
        }

        public IReadOnlyList<LanguageInfoItem> LanguageOptions { get; }
        public IReadOnlyList<LanguageGrouping> GroupedLanguageOptions { get; }
        public LanguageGroupingDescriptionViewModel GroupDescriptionViewModel
        {
            get => this._groupDescriptionViewModel;
            private set
            {
                if (Equals(this._groupDescriptionViewModel, value))
                {
                    return;
                }

                // update values on UI
                this._groupDescriptionViewModel = value;
                this.RaisePropertyChanged(UI.GroupDescriptionViewModel);
            }
        }

        public override void Localize()
        {
            base.Localize();

            // Group titles and descriptions are localized along with the base title.
            foreach (var group in this.GroupedLanguageOptions)
            {
                group.Localize();
            }
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();

            // Only a Value set from outside re-runs the lookup. When SelectedLanguage wrote it,
            // the item is already correct.
            if (this._baseValuePropertyWasSetDirectly)
            {
                this.UpdateSelectedItem();
                this.RaisePropertyChanged(nameof(this.SelectedLanguage));
            }

            // The callback runs on every value change, whether it came from a selection or from a
            // direct assignment.
            this._onValueSelected?.Invoke();
        }

        private void UpdateSelectedItem()
        {
            // save values and update UI
            if (this._selectedItem != null)
            {
                this._selectedItem.IsSelected = false;
            }

            // The lookup ignores case; an unknown value leaves nothing selected.
            this._selectedItem = this.LanguageOptions.FirstOrDefault(
                language => string.Equals(language.LanguageKey, this.Value, StringComparison.OrdinalIgnoreCase));
            if (this._selectedItem != null)
            {
                this._selectedItem.IsSelected = true;
            }
        }

        private List<LanguageGrouping> SortLanguageOptions()
        {
            // first group
            var fullySupportedLanguages = new List<LanguageInfoItem>();

            // second group
            var partiallySupportedLanguages = new List<LanguageInfoItem>();

            // we sort languages by fully or partial supported
            var appAvailableLanguages = Localizer.Instance
                .GetAppLocales()
                .Select(x => x.IsoLanguageKey.Split('_')[0]); // convert es_UN to es
            foreach (var languageItem in this.LanguageOptions)
            {
                // The neutral model always counts as fully supported. Any other language needs
                // both the All support value and an app locale with the same two-letter prefix.
                // For example, app locale "es_UN" gives "es", which matches item "es_MX".
                if (string.Equals(languageItem.LanguageKey, NeutralLanguageModel.NeutralLanguageModelName, StringComparison.OrdinalIgnoreCase)
                    || (languageItem.Supports == LanguageSupport.All
                    && appAvailableLanguages
                    .Any(twoLetterCode => string.Equals(twoLetterCode, languageItem.TwoLetterIsoLanguageKey, StringComparison.OrdinalIgnoreCase))))
                {
                    fullySupportedLanguages.Add(languageItem);
                    continue;
                }

                partiallySupportedLanguages.Add(languageItem);
            }

            // now sort each group, putting the neutral language at the end
            // and the others by target language name
            fullySupportedLanguages.Sort();
            // Sorting uses LanguageInfoItem.CompareTo, which places the neutral model last.
            partiallySupportedLanguages.Sort();

            // Both groups are always returned, fully supported first, even when one is empty.
            return new List<LanguageGrouping>
            {
                new LanguageGrouping("FullySupportedLanguagesTitle",
                    "FullySupportedLanguageDescription", fullySupportedLanguages, this.OnShowDescription),
                new LanguageGrouping("PartiallySupportedLanguagesTitle",
                    "PartiallySupportedLanguageDescription", partiallySupportedLanguages, this.OnShowDescription),
            };
        }

        private void OnShowDescription(LanguageGrouping languageGroup)
        {
            // Opening a description replaces any open one. The close action sets it back to null
            // to dismiss the popover.
            this.GroupDescriptionViewModel = new LanguageGroupingDescriptionViewModel(languageGroup, () =>
            {
                // close popup
                this.GroupDescriptionViewModel = null;
            });
        }

        /// <summary>
        /// The change notifications this view model raises, one shared instance per property.
        /// </summary>
        private static class UI
        {
            public static readonly PropertyChangedEventArgs SelectedLanguage = new PropertyChangedEventArgs(nameof(LanguagePickerViewModel.SelectedLanguage));
            public static readonly PropertyChangedEventArgs GroupDescriptionViewModel = new PropertyChangedEventArgs(nameof(LanguagePickerViewModel.GroupDescriptionViewModel));
        }
    }
}
