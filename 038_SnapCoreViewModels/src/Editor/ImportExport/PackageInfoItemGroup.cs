/*
 * Groups package items under a localized title for grouped list binding. Key holds the translated
 * title, and Localize translates it again and then calls Localize on every item held at that
 * moment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class PackageInfoItemGroup : ObservableCollection<PackageInfoItem>, IGrouping<string, PackageInfoItem>, ILocalizable
    {
        private readonly string _titleKey;

        public PackageInfoItemGroup(string titleKey, IEnumerable<PackageInfoItem> packages)
            : base(packages)
        {
            _titleKey = titleKey;
            Localize();
        }

        public string Key {
            get;
            private set;
        }

        public void Localize()
        {
            // With a null key, Key is never set and stays null, but the items are still localized.
            if (!(_titleKey is null))
            {
                Key = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            }

            foreach (var item in this)
            {
                item.Localize();
            }
        }
    }
}
