/*
 * Groups page set items by language: the key is the culture resolved from an ISO language code,
 * and Localize builds the header from language display names. Add merges more items into the same
 * sorted list.
 */
using System.Collections.Generic;
using System.Globalization;
using PropertyChanged;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    [AddINotifyPropertyChangedInterface]
    public sealed class CulturePageSetGrouping : BasePageSetGrouping<CultureInfo>
    {
        public CulturePageSetGrouping(string isoLanguageCode, IEnumerable<NewPageSetItemInfo> pageSetItemInfos) : base(pageSetItemInfos)
        {
            Key = LanguageUtilities.TryGetCultureInfo(isoLanguageCode);

            Localize();
        }

        public override CultureInfo CultureInfo => Key;

        /// <summary>
        /// List.Sort is not stable, so items with equal titles may change order, unlike the initial
        /// OrderBy.
        /// </summary>
        public void Add(IEnumerable<NewPageSetItemInfo> items)
        {
            _pageSetItemInfos.AddRange(items);
            
            // Alphabetize pagesets inside groupings
            _pageSetItemInfos.Sort((x, y) => string.Compare(x.Title, y.Title));
        }

        public override void Localize()
        {
            GroupDetailText = string.Empty;

            var languageDisplayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
            var nativeTitle = languageDisplayNameProvider.GetDisplayNameForTargetLanguage(Key.Name, Key.Name);
            var detailTitle = languageDisplayNameProvider.GetDisplayNameForTargetLanguage(Key.Name, Strings.Culture.Name);

            GroupTitleText = nativeTitle;

            // Example: the names 'Deutsch' and 'German' give the title 'Deutsch - German', while
            // identical names leave a single name.
            if (!string.Equals(nativeTitle, detailTitle))
            {
                GroupTitleText += $" - {detailTitle}";
            }
        }
    }
}
