using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Snap.Core.Locale;
using Snap.Core.Services;

using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Category for downloadable voices in other locales than the user's language
    /// </summary>
    public class DownloadableVoicesOtherLocalesCategory : DownloadableVoiceCategoryBase
    {
        /// <summary>
        /// Construct a DownloadableVoicesOtherLocalesCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        public DownloadableVoicesOtherLocalesCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            CultureInfo primaryCulture)
        : this(
                voiceDownloaderService,
                primaryCulture,
                new DefaultLocalizedTextProvider("DownloadableHeader")) { }

        /// <summary>
        /// Construct a DownloadableVoicesOtherLocalesCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        /// <param name="textProvider"> The provider of localized text. </param>
        /// <remarks> This constructor exists to facilitate testing and product specific names for this category. </remarks>
        protected DownloadableVoicesOtherLocalesCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            CultureInfo primaryCulture,
            ILocalizedTextProvider textProvider)

            : base(voiceDownloaderService, primaryCulture, textProvider) { }

        /// <summary>
        /// Called when the voices managed and provided by the voice downloader are updated.
        /// </summary>
        /// <param name="allInstalledVoices"> The voices that are currently installed on the device. </param>
        /// <param name="allDownloadableVoices"> The voices that are available for the device to download. </param>
        public override void OnDownloadableVoicesAvailable(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, IReadOnlyList<IDownloadableTtsVoiceInfo> allDownloadableVoices)
        {
            // The base call rebuilds the list first. This category has no fallback list and no
            // "More" link.
            base.OnDownloadableVoicesAvailable(allInstalledVoices, allDownloadableVoices);

            // An empty category shows a single message item instead of no rows.
            if (!this.Any())
            {
                ShowNoVoicesAvailable();
            }
        }

        /// <summary>
        /// Called when a voice is installed.
        /// </summary>
        /// <param name="voiceInfo"> The installed voice. </param>
        public override void OnVoiceInstalled(TtsVoiceInfo voiceInfo)
        {
            // The base call may have emptied the list, so the message is shown again in that case.
            base.OnVoiceInstalled(voiceInfo);
            if (!this.Any())
            {
                ShowNoVoicesAvailable();
            }
        }

        /// <summary>
        /// Called when a voice is uninstalled.
        /// </summary>
        /// <param name="voiceInfo"> The uninstalled voice. </param>
        public override void OnVoiceUninstalled(TtsVoiceInfo voiceInfo)
        {
            // Captured before the base call because the base call changes
            // _voicesUsedInThisCategory. The message is removed only on the change from empty to
            // non-empty.
            bool noDownloadedVoices = !_voicesUsedInThisCategory.Any();

            base.OnVoiceUninstalled(voiceInfo);
            if (noDownloadedVoices && _voicesUsedInThisCategory.Any())
            {
                var messageVoicePickerItemInfo = this.FirstOrDefault(item => item is MessageVoicePickerItemInfo);

                Remove(
                    messageVoicePickerItemInfo);
            }
        }

        protected override bool ShowVoiceInThisCategory(IDownloadableTtsVoiceInfo downloadableVoice)
        {
            // This is the exact negation of the test in DownloadableVoicesCurrentLocaleCategory.
            // With the same primary culture, each voice lands in exactly one of the two
            // categories.
            return !MatchesCurrentLocale(downloadableVoice.LanguageCode);
        }
    }
}
