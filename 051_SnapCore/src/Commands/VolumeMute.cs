/*
 * Toggles mute on the speech output device. Muting goes through the confirmation dialog in
 * SafeChangeVolume; unmuting is applied directly.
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
    [Command(nameof(Strings.VolumeMuteCmdNameKey2), nameof(Strings.VolumeMuteCmdDescKey2), CommandCategoryType.VolumeControl)]
    public class VolumeMute : VolumeCommand<VolumeMute>, IButtonAutoPopulator
    {
        private const int VolumeMuteSymbolId = 43568;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("VolumeMuteCmdNameKey2", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(pageSetImageId: 0, librarySymbolId: VolumeMuteSymbolId);
        }

        /// <inheritdoc/>
        protected override void Execute(IVolumeService volumeService)
        {
            var userService = CoreIoc.Provider.Resolve<IUserService>();
            var user = userService.CurrentUser;

            // With no user or settings, an empty device id is passed to the volume service as it
            // stands.
            var speechOutputId = user?.Settings?.SpeechOutputDeviceId ?? "";
            var isMuted = volumeService.GetDeviceMute(speechOutputId);
            // The target state is captured now, so the lambdas act on the state read here even if
            // the dialog is answered later.
            var willMute = !isMuted;

            // Because the validator returns willMute, the dialog appears only when the command is
            // about to mute.
            SafeChangeVolume(
                showAlertValidatorFunc: () => willMute,
                performChangeAction: () =>
                {
                    volumeService.SetDeviceMute(speechOutputId, willMute);
                }
            );
        }
    }
}
