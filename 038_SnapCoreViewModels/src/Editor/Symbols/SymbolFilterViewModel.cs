/*
 * Modal dialog model for filtering symbols by age and gender tags. It takes every tag from the
 * symbol service and turns the age and gender tags into toggle items, leaving out a few tag names.
 * Each toggle receives a TagSettingsUpdater whose Update adds or removes that tag in the current
 * user's FilterTags, saves the settings and then calls the caller's onUpdate. Population runs
 * once, from the constructor.
 */
using System;
using System.CodeDom.Compiler;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.LanguageModel.Impl;
using PropertyChanged;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public class SymbolFilterViewModel : ModalViewModel, ILocalizable
    {
        private string symbolFilterDialogTitle;

        private readonly ISymbolService _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        /// <summary>
        /// Tags are assigned to the age or gender list by comparing their TagCategory with these
        /// two values.
        /// </summary>
        public string AgeTagCategoryEnglish = SymbolLibrary.AgeCategoryEnglish;
        public string GenderTagCategoryEnglish = SymbolLibrary.GenderCategoryEnglish;

        /// <summary>
        /// onUpdate is called after each toggle change that was saved; resultAction goes to the
        /// modal base.
        /// </summary>
        public SymbolFilterViewModel(Action onUpdate, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            PopulateTagFilters(onUpdate);
            Localize();
        }

        private List<TagToggleItem> _ageCheckableItems = new List<TagToggleItem>();

        public List<TagToggleItem> AgeCheckableItems
        {
            get => _ageCheckableItems;
            set
            {
                if (Equals(_ageCheckableItems, value))
                {
                    return;
                }

                _ageCheckableItems = value;
            }
        }

        private List<TagToggleItem> _genderCheckableItems = new List<TagToggleItem>();

        public List<TagToggleItem> GenderCheckableItems
        {
            get => _genderCheckableItems;
            set
            {
                if (Equals(_genderCheckableItems, value))
                {
                    return;
                }

                _genderCheckableItems = value;
            }
        }

        public string SymbolFilterDialogTitle
        {
            get => symbolFilterDialogTitle;
            set
            {
                if (string.Equals(symbolFilterDialogTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                symbolFilterDialogTitle = value;
            }
        }

        public BritezaColor TagFilterForegroundColor => BritezaColors.Teal;

        public void Localize()
        {
            SymbolFilterDialogTitle = Strings.SymbolFilterTitle;
        }

        private void PopulateTagFilters(Action onUpdate)
        {
            // Materialized once because the tag list is filtered twice below.
            var tags = _symbolService.GetAllTags().ToList();
            
            var ageUpdater = new TagSettingsUpdater
            {
                GetTags = (userService) => userService?.CurrentUser?.Settings?.FilterTags
                    .Where(tag => tag.TagCategory.Equals(AgeTagCategoryEnglish)).ToList(),
                Update = (tag, add) =>
                {
                    // With no user or settings the toggle change is dropped: nothing is saved and
                    // onUpdate is not called.
                    if (_userService?.CurrentUser?.Settings == null)
                    {
                        return;
                    }

                    if (add)
                    {
                        _userService.CurrentUser.Settings.FilterTags.Add(tag);
                    }
                    else
                    {
                        _userService.CurrentUser.Settings.FilterTags.Remove(tag);
                    }

                    // Persist before onUpdate, so the callback sees the saved filter state.
                    _userService.CurrentUser.Settings.Save();
                    onUpdate();
                },
            };

            var genderUpdater = new TagSettingsUpdater()
            {
                GetTags = userService => userService?.CurrentUser?.Settings?.FilterTags
                    .Where(tag => tag.TagCategory.Equals(GenderTagCategoryEnglish)).ToList(),
                Update = (tag, add) =>
                {
                    if (_userService?.CurrentUser?.Settings == null)
                    {
                        return;
                    }

                    if (add)
                    {
                        _userService.CurrentUser.Settings.FilterTags.Add(tag);
                    }
                    else
                    {
                        _userService.CurrentUser.Settings.FilterTags.Remove(tag);
                    }

                    _userService.CurrentUser.Settings.Save();
                    onUpdate();
                },
            };

            // The existing list instances are cleared and refilled rather than replaced.
            AgeCheckableItems.Clear();
            // Age toggles exclude the mixed, neutral and teen tag names; matching uses
            // string.Equals, which is ordinal and case-sensitive.
            tags.Where(tag =>
                        tag.TagCategory.Equals(AgeTagCategoryEnglish) &&
                        !tag.TagName.Equals(SymbolLibrary.MixedTypeEnglish) &&
                        !tag.TagName.Equals(SymbolLibrary.NeutralTypeEnglish) &&
                        !tag.TagName.Equals(SymbolLibrary.TeenTypeEnglish))
                .Select(tag => new TagToggleItem(tag, ageUpdater)).ToList()
                .ForEach(AgeCheckableItems.Add);

            GenderCheckableItems.Clear();
            // Gender toggles exclude mixed, neutral and unknown, so the two lists differ in one
            // excluded name.
            tags.Where(tag =>
                        tag.TagCategory.Equals(GenderTagCategoryEnglish) &&
                        !tag.TagName.Equals(SymbolLibrary.MixedTypeEnglish) &&
                        !tag.TagName.Equals(SymbolLibrary.NeutralTypeEnglish) &&
                        !tag.TagName.Equals(SymbolLibrary.UnknownTypeEnglish))
                .Select(tag => new TagToggleItem(tag, genderUpdater)).ToList()
                .ForEach(GenderCheckableItems.Add);
        }
    }
}
