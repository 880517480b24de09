using System;
using System.Collections.Generic;
using System.Globalization;

using Snap.Core.Locale;
using Snap.Core.Services;

using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Category for downloadable, purchasable, voices in the user's language
    /// </summary>
    public class PurchasableVoicesCurrentLocaleCategory : DownloadableVoicesCurrentLocaleCategory
    {
        /// <summary>
        /// Construct a PurchasableVoicesCurrentLocaleCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="onMoreDownloadableVoicesSelected"> Action to take when the user selects to see more voices. </param>
        /// <param name="titleKey"> The key for the localized text for the category heading. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        public PurchasableVoicesCurrentLocaleCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            Action onMoreDownloadableVoicesSelected,
            string titleKey,
            CultureInfo primaryCulture = null)
        : base(voiceDownloaderService, onMoreDownloadableVoicesSelected, primaryCulture, new DefaultLocalizedTextProvider(titleKey)) { }

        /// <summary>
        /// Filtering, fallback and the "More" link come from the base category; only the item type
        /// differs. Installs in progress are ignored, and every item is built from the voice info
        /// as a purchasable item. The heading comes from titleKey.
        /// </summary>
        protected override InstalledOrDownloadableVoicePickerItemBase FactoryVoicePickerItem(
            IDownloadableTtsVoiceInfo downloadableVoiceInfo,
            IEnumerable<IInstallToken> voiceInstallsInProgress)
        {
            return new PurchasableVoicePickerItemInfo(downloadableVoiceInfo);
        }
    }
}
