/*
 * Toggles whether the current user's audio feedback is muted, then saves the settings. The target
 * state is worked out once: currently unmuted means mute, otherwise unmute. The change goes
 * through SafeChangeVolume, whose predicate returns that same target, so only a mute request
 * reports true to it.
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
    [Command("FeedbackVolumeMuteCmdNameKey", "FeedbackVolumeMuteCmdDescKey", CommandCategoryType.VolumeControl)]
    public class FeedbackVolumeMute : VolumeCommand<FeedbackVolumeMute>, IButtonAutoPopulator
    {
        private const int VolumeMuteSymbolId = 43747;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("FeedbackVolumeMuteCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("feedback_volume_mute.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(VolumeMuteSymbolId, () => image.Data);
        }

        protected override void Execute(IVolumeService volumeService)
        {
            var userService = CoreIoc.Provider.Resolve<IUserService>();
            var user = userService.CurrentUser;
            // Captured once, so the predicate and the action agree on which way the toggle goes.
            var willMute = user.Settings.MuteAudioFeedback == false;
            SafeChangeVolume(() => willMute,
                () =>
                    {
                        // The action writes the captured target rather than re-reading the
                        // setting.
                        user.Settings.MuteAudioFeedback = willMute;
                        user.Settings.Save(true);
                    });
        }
    }
}
