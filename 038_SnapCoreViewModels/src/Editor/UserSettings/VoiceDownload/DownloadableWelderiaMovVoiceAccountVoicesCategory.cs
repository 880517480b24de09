using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Snap.Core.Locale;
using Snap.Core.Services;

using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Category for downloadable voices from the voice account
    /// </summary>
    public class DownloadableWelderiaMovVoiceAccountVoicesCategory : DownloadableVoiceCategoryBase
    {
        /// <summary>
        /// Construct a DownloadableWelderiaMovVoiceAccountVoicesCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        /// <param name="localizedTextProvider"> The provider of localized text. </param>
        public DownloadableWelderiaMovVoiceAccountVoicesCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            CultureInfo primaryCulture,
            ILocalizedTextProvider localizedTextProvider)

            : base(voiceDownloaderService, primaryCulture, localizedTextProvider) { }

        /// <summary>
        /// Called when the voices managed and provided by the voice downloader are updated.
        /// </summary>
        /// <param name="allInstalledVoices"> The voices that are currently installed on the device. </param>
        /// <param name="allDownloadableVoices"> The voices that are available for the device to download. </param>
        public override void OnDownloadableVoicesAvailable(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, IReadOnlyList<IDownloadableTtsVoiceInfo> allDownloadableVoices)
        {
            // The base call rebuilds the list first, so the emptiness check below sees the final
            // contents.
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
            base.OnVoiceInstalled(voiceInfo);
            // The base call may have removed the last item, so an empty category gets the
            // no-voices message again.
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
            // _voicesUsedInThisCategory. The message is removed only when the set goes from empty
            // to non-empty.
            bool noDownloadedVoices = !_voicesUsedInThisCategory.Any();

            base.OnVoiceUninstalled(voiceInfo);
            if (noDownloadedVoices && _voicesUsedInThisCategory.Any())
            {
                var messageVoicePickerItemInfo = this.FirstOrDefault(item => item is MessageVoicePickerItemInfo);

                Remove(
                    messageVoicePickerItemInfo);
            }
        }

        /// <summary>
        /// No locale filter applies here: every downloadable voice belongs to this category.
        /// </summary>
        protected override bool ShowVoiceInThisCategory(IDownloadableTtsVoiceInfo downloadableVoice)
        {
            return true;
        }

        protected override InstalledOrDownloadableVoicePickerItemBase FactoryVoicePickerItem(
            IDownloadableTtsVoiceInfo downloadableVoiceInfo,
            IEnumerable<IInstallToken> voiceInstallsInProgress)
        {
            // The first install token whose ItemInfo equals the voice is used. A voice with an
            // install in progress gets its item built from that token, so the item follows the
            // running install. Any other voice gets its item built from the plain voice info.
            var installToken = voiceInstallsInProgress.FirstOrDefault(token => token.ItemInfo.Equals(downloadableVoiceInfo));
            if (installToken == null)
            {
                return new WelderiaMovVoicePickerItemInfo(downloadableVoiceInfo);
            }

            return new WelderiaMovVoicePickerItemInfo(installToken);
        }
    }
}
