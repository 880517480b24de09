/*
 * Builds picker options grouped under localized titles. The grouped view model lets its base class
 * build the flat ValueOptions list. It then walks the supplied key-to-enum groups and places the
 * matching existing EnumItem objects into LocalizableEnumGrouping lists, whose Title is localized
 * from the group key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Converters;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common
{
    public sealed class LocalizableEnumGrouping : List<EnumItem<Enum>>, ILocalizable
    {
        private readonly string _key;

        public LocalizableEnumGrouping(string key)
        {
            _key = key;

            Localize();
        }

        public string Title { get; private set; }

        public void Localize()
        {
            // A null or empty key leaves Title unchanged, so it stays null for such a group.
            if (!string.IsNullOrEmpty(_key))
                Title = Localizer.Instance.Localize(_key, Strings.Culture);
        }
    }

    public class GroupedEnumPickerViewModel : EnumPickerViewModel
    {
        public GroupedEnumPickerViewModel(
            object ownerInstance,
            string propertyName,
            string titleKey,
            string parentTitleKey,
            IEnumerable<KeyValuePair<string, IEnumerable<Enum>>> groupedEnums,
            IMvxValueConverter converter = null,
            bool trackCreation = true)
            : base(ownerInstance, propertyName, titleKey, parentTitleKey, null, converter, trackCreation)
        {
            GroupedValueOptions = GetGroupedOptions(groupedEnums);
        }

        /// <summary>
        /// Enum values grouped by their localized list names.
        /// Note that the grouping collection contains EnumItems in addition to the standard ValueOptions.
        /// </summary>
        public IEnumerable<LocalizableEnumGrouping> GroupedValueOptions { get; }

        private IEnumerable<LocalizableEnumGrouping> GetGroupedOptions(IEnumerable<KeyValuePair<string, IEnumerable<Enum>>> groupedEnums)
        {
            // ValueOptions is materialized once because it is searched once per enum value below.
            var valueOptions = ValueOptions as IList<EnumItem<Enum>> ?? ValueOptions.ToList();

            var theGrouping = new List<LocalizableEnumGrouping>();
            foreach (KeyValuePair<string, IEnumerable<Enum>> grouping in groupedEnums)
            {
                var localizableGrouping = new LocalizableEnumGrouping(grouping.Key);
                foreach (Enum enumValue in grouping.Value)
                {
                    // Values missing from ValueOptions are skipped, and an enum listed in two
                    // groups adds the same EnumItem instance to both.
                    var valueItem = valueOptions.FirstOrDefault(x => x.Value.Equals(enumValue));
                    if (valueItem != null)
                    {
                        localizableGrouping.Add(valueItem);
                    }
                }
                // Groups with no matched values are dropped, so the result can hold fewer groups
                // than groupedEnums; for example, a group whose enums are all absent yields
                // nothing.
                if (localizableGrouping.Count > 0)
                    theGrouping.Add(localizableGrouping);
            }
            return theGrouping;
        }
    }
}
