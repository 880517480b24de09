using System.Collections.Generic;
using System.Globalization;

using Snap.Core.Locale;
using Snap.Core.Services;

using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Category for downloadable, purchasable, voices in other locales than the user's language
    /// </summary>
    public class PurchasableVoicesOtherLocalesCategory : DownloadableVoicesOtherLocalesCategory
    {
        /// <summary>
        /// Construct a PurchasableVoicesOtherLocalesCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="titleKey"> The key for the localized text for the category heading. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        public PurchasableVoicesOtherLocalesCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            string titleKey,
            CultureInfo primaryCulture)
        : base(
                voiceDownloaderService,
                primaryCulture,
                new DefaultLocalizedTextProvider(titleKey)) { }

        /// <summary>
        /// Locale filtering comes from the base category. Installs in progress are ignored, and
        /// every item is built from the voice info as a purchasable item. The heading comes from
        /// titleKey.
        /// </summary>
        protected override InstalledOrDownloadableVoicePickerItemBase FactoryVoicePickerItem(
            IDownloadableTtsVoiceInfo downloadableVoiceInfo,
            IEnumerable<IInstallToken> voiceInstallsInProgress)
        {
            return new PurchasableVoicePickerItemInfo(downloadableVoiceInfo);
        }
    }
}
