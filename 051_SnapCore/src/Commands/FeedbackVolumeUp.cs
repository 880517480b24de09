/*
 * Raises the current user's audio feedback volume by VolumeDelta, capped at 1, after unmuting. It
 * then saves the new level. Unlike the volume-down command, the predicate it passes to
 * SafeChangeVolume always returns false.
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
    [Command("FeedbackVolumeUpCmdNameKey", "FeedbackVolumeUpCmdDescKey", CommandCategoryType.VolumeControl)]
    public class FeedbackVolumeUp : VolumeCommand<FeedbackVolumeUp>, IButtonAutoPopulator
    {
        private const int VolumeUpSymbolId = 43751;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("FeedbackVolumeUpCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("feedback_volume_up_3.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(VolumeUpSymbolId, () => image.Data);
        }

        protected override void Execute(IVolumeService volumeService)
        {
            var userService = CoreIoc.Provider.Resolve<IUserService>();
            var user = userService.CurrentUser;
            var volume = user.Settings.GetAudioFeedbackVolume();
            user.Settings.MuteAudioFeedback = false;
            // Only volumes below 1 are raised; at 1 or above the command stops after unmuting.
            if (!(volume < 1)) return;
            float newVolume = volume + VolumeDelta;
            // For example, a volume of 0.95 with a step of 0.1 gives 1.05, which is capped to 1.
            if (newVolume > 1)
            {
                newVolume = 1;
            }
            SafeChangeVolume(() => false,
                () => 
                    {
                        user.Settings.SetAudioFeedbackVolume(newVolume);
                        user.Settings.Save(true);
                    });
        }
    }
}
