using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Snap.Core.Locale;
using Snap.Core.Services;

using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Category for downloadable voices in the user's language
    /// </summary>
    public class DownloadableVoicesCurrentLocaleCategory : DownloadableVoiceCategoryBase
    {
        /// <summary>
        /// Runs when the user picks the "More" link item.
        /// </summary>
        private readonly Action _onMoreDownloadableVoicesSelected;

        /// <summary>
        /// Construct a DownloadableVoicesCurrentLocaleCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="onMoreDownloadableVoicesSelected"> Action to take when the user selects to see more voices. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        public DownloadableVoicesCurrentLocaleCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            Action onMoreDownloadableVoicesSelected,
            CultureInfo primaryCulture = null)
        : this(
                voiceDownloaderService,
                onMoreDownloadableVoicesSelected,
                primaryCulture,
                new DefaultLocalizedTextProvider("DownloadableHeader")) { }

        /// <summary>
        /// Construct a DownloadableVoicesCurrentLocaleCategory.
        /// </summary>
        /// <param name="voiceDownloaderService"> The downloader service that provides downloadable voices information. </param>
        /// <param name="onMoreDownloadableVoicesSelected"> Action to take when the user selects to see more voices. </param>
        /// <param name="primaryCulture"> The primary culture. </param>
        /// <param name="localizedTextProvider"> The provider of localized text. </param>
        /// <remarks> This constructor exists to facilitate testing and product specific names for this category. </remarks>
        protected DownloadableVoicesCurrentLocaleCategory(
            IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService,
            Action onMoreDownloadableVoicesSelected,
            CultureInfo primaryCulture,
            ILocalizedTextProvider localizedTextProvider)

            : base(voiceDownloaderService, primaryCulture, localizedTextProvider)
        {
            _onMoreDownloadableVoicesSelected = onMoreDownloadableVoicesSelected;
        }

        /// <summary>
        /// Called when the voices managed and provided by the voice downloader are updated.
        /// </summary>
        /// <param name="allInstalledVoices"> The voices that are currently installed on the device. </param>
        /// <param name="allDownloadableVoices"> The voices that are available for the device to download. </param>
        public override void OnDownloadableVoicesAvailable(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, IReadOnlyList<IDownloadableTtsVoiceInfo> allDownloadableVoices)
        {
            base.OnDownloadableVoicesAvailable(allInstalledVoices, allDownloadableVoices);

            // This counts every item in the list after the base call rebuilt it.
            bool hasDownloadableVoices = this.Any();
            bool hasUndownloadedVoices = _voicesNotUsedInThisCategory.Any();
            // There are three cases. If the list has items and other voices exist, a "More" link
            // is appended. If the list is empty but other voices exist, those voices are listed
            // directly. If there are no voices at all, the no-voices message is shown.
            if (hasDownloadableVoices && hasUndownloadedVoices)
            {
                ShowLinkToMoreVoices();
            }
            else if (!hasDownloadableVoices && hasUndownloadedVoices)
            {
                // Fetched once and shared by every item, so voices already being installed show as
                // in progress.
                var voiceInstallsInProgress = _voiceDownloaderService.GetInstallsInProgress();
                var downloadableVoices = _voicesNotUsedInThisCategory.Select(
                                                                             voice => FactoryVoicePickerItem(
                                                                                 voice,
                                                                                 voiceInstallsInProgress))
                                                                     .ToList();
                // Sorted before AddRange so the items go in already ordered by the primary-culture
                // comparer.
                downloadableVoices.Sort(new VoicePickerItemComparer(_primaryCulture));
                AddRange(downloadableVoices);
            }
            else if (!hasDownloadableVoices)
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
            // The checks below read the sets as they are after the base update.
            base.OnVoiceInstalled(voiceInfo);

            bool noDownloadedVoices = !_voicesUsedInThisCategory.Any();
            bool hasUndownloadedVoices = _voicesNotUsedInThisCategory.Any();
            // There are none of this category's own voices, so the list is rebuilt from the other
            // voices. Clear drops whatever is there first, including any message item.
            if (noDownloadedVoices && hasUndownloadedVoices)
            {
                Clear();
                var voiceInstallsInProgress = _voiceDownloaderService.GetInstallsInProgress();
                var downloadableVoices = _voicesNotUsedInThisCategory.Select(
                                                                             voice => FactoryVoicePickerItem(
                                                                                 voice,
                                                                                 voiceInstallsInProgress))
                                                                     .ToList();
                downloadableVoices.Sort(new VoicePickerItemComparer(_primaryCulture));
                AddRange(downloadableVoices);
            }
            else if (!noDownloadedVoices && !hasUndownloadedVoices)
            {
                // Once _voicesNotUsedInThisCategory is empty, the link has nothing left to show.
                // Only the last item is checked, so the link must stay at the end of the list.
                if (Count > 0 && this[Count - 1] is LinkVoicePickerItemInfo) // Remove the MoreVoices when this is the last voice downloaded
                {
                    RemoveAt(
                        Count - 1);
                }
            }
            else if (noDownloadedVoices)
            {
                // This is reached only when both _voicesUsedInThisCategory and
                // _voicesNotUsedInThisCategory are empty.
                ShowNoVoicesAvailable(); // End with the message that there are no voices available
            }
        }

        /// <summary>
        /// Called when a voice is uninstalled.
        /// </summary>
        /// <param name="voiceInfo"> The uninstalled voice. </param>
        public override void OnVoiceUninstalled(TtsVoiceInfo voiceInfo)
        {
            // Captured before the base call so the transition from empty to non-empty can be
            // detected afterwards.
            bool noDownloadedVoices = !_voicesUsedInThisCategory.Any();

            base.OnVoiceUninstalled(voiceInfo);

            bool hasDownloadedVoices = _voicesUsedInThisCategory.Any();
            bool hasUndownloadedVoices = _voicesNotUsedInThisCategory.Any();

            // Looked up before the branches. It is used only when the uninstalled voice is put
            // back into the fallback list.
            var uninstalledVoice = GetDownloadableVoiceInfo(voiceInfo);
            // The message goes once either set has voices, whichever one gained them.
            if (noDownloadedVoices && (hasDownloadedVoices || hasUndownloadedVoices))
            {
                // Remove any NoVoices message
                var messageVoicePickerItemInfo = this.FirstOrDefault(item => item is MessageVoicePickerItemInfo);
                if (messageVoicePickerItemInfo != null)
                {
                    Remove(
                        messageVoicePickerItemInfo);
                }
            }

            // In fallback mode the uninstalled voice returns at its sorted position.
            // FindInsertionIndex keeps the order without re-sorting the whole list.
            if (!hasDownloadedVoices && hasUndownloadedVoices)
            {
                var voiceInstallsInProgress = _voiceDownloaderService.GetInstallsInProgress();
                var voicePickerItem = FactoryVoicePickerItem(uninstalledVoice, voiceInstallsInProgress);
                var index = FindInsertionIndex(voicePickerItem);
                Insert(
                    index,
                    voicePickerItem);
            }
            else if (noDownloadedVoices && hasDownloadedVoices)
            {
                // This category's first voice has just appeared, so the fallback items from other
                // locales no longer belong here.
                RemoveVoicesFromOtherLocales();
            }

            // The link is added only if absent, so repeated uninstalls never add a second one.
            if (hasDownloadedVoices && hasUndownloadedVoices)
            {
                if (!this.Any(item => item is LinkVoicePickerItemInfo)) // If link is not already present
                {
                    ShowLinkToMoreVoices();
                }
            }
        }

        protected override bool ShowVoiceInThisCategory(IDownloadableTtsVoiceInfo downloadableVoice)
        {
            return MatchesCurrentLocale(downloadableVoice.LanguageCode);
        }

        private void RemoveVoicesFromOtherLocales()
        {
            // Count is re-read on every pass because removals shrink the list.
            for (int i = 0; i < Count; i++)
            {
                // Only downloadable items are tested. Message and link items are never removed
                // here.
                var downloadableVoicePickerItemInfo = this[i] as DownloadableVoicePickerItemInfo;
                if (downloadableVoicePickerItemInfo != null && !MatchesCurrentLocale(downloadableVoicePickerItemInfo.LanguageKey))
                {
                    RemoveAt(
                        i);
                    // After RemoveAt the next item shifts into slot i. Stepping back keeps it from
                    // being skipped.
                    --i;
                }
            }
        }

        private void ShowLinkToMoreVoices()
        {
            // Add appends, so the link is always last. OnVoiceInstalled relies on this when it
            // removes the link.
            Add(new LinkVoicePickerItemInfo("More", _onMoreDownloadableVoicesSelected));
        }
    }
}
