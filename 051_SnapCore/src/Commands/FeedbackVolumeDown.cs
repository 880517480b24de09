/*
 * Lowers the current user's audio feedback volume by the shared VolumeDelta step, stops at zero,
 * and saves the settings. It unmutes feedback first, so pressing it while muted also unmutes, even
 * when the volume is already zero. The change goes through SafeChangeVolume with a predicate that
 * reports whether the step crosses the alert threshold.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("FeedbackVolumeDownCmdNameKey", "FeedbackVolumeDownCmdDescKey", CommandCategoryType.VolumeControl)]
    public class FeedbackVolumeDown : VolumeCommand<FeedbackVolumeDown>, IButtonAutoPopulator
    {
        private const int VolumeDownSymbolId = 43746;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("FeedbackVolumeDownCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("feedback_volume_down_3.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(VolumeDownSymbolId, () => image.Data);
        }

        protected override void Execute(IVolumeService volumeService)
        {
            var userService = CoreIoc.Provider.Resolve<IUserService>();
            var user = userService.CurrentUser;
            var volume = user.Settings.GetAudioFeedbackVolume();
            user.Settings.MuteAudioFeedback = false;
            // At zero or below there is nothing to lower, but the unmute set just above still
            // stays in effect.
            if (volume <= 0) return;
            float newVolume = volume - VolumeDelta;
            // If the step exceeds the remaining volume, the result is clamped: for example, a
            // volume of 0.05 and a step of 0.1 give -0.05, which becomes 0.
            if (newVolume < 0)
            {
                newVolume = 0;
            }
            // The first delegate compares the old and new levels against the alert threshold, and
            // the second applies the new level and saves it.
            SafeChangeVolume(() => IsVolumeCrossingAlertThreshold(volume, newVolume),
                () => 
                    {
                        user.Settings.SetAudioFeedbackVolume(newVolume);
                        user.Settings.Save(true);
                    });
        }
    }
}
