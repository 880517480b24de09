/*
 * Raises the speech output device's volume by VolumeDelta and clamps it at 1. The device is
 * unmuted first. The change goes through SafeChangeVolume with a validator that is always false,
 * so it is applied without a dialog.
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
    [Command(nameof(Strings.VolumeUpCmdNameKey2), nameof(Strings.VolumeUpCmdDescKey2), CommandCategoryType.VolumeControl)]
    public class VolumeUp : VolumeCommand<VolumeUp>, IButtonAutoPopulator
    {
        private const int VolumeUpSymbolId = 43765;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("VolumeUpCmdNameKey2", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceDisplayImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("volume_up_3.emf");
            return SymbolLibrary.FactoryLibrarySymbolImage(VolumeUpSymbolId, () => resourceDisplayImage.Data);
        }

        /// <inheritdoc/>
        protected override void Execute(IVolumeService volumeService)
        {
            const float delta = VolumeDelta;
            var userService = CoreIoc.Provider.Resolve<IUserService>();
            var user = userService.CurrentUser;
            float newVolume;

            // With no user or settings, an empty device id is passed to the volume service as it
            // stands.
            var speechOutputId = user?.Settings?.SpeechOutputDeviceId ?? "";

            // Unmuting happens before the max check, so a muted device at full volume is still
            // unmuted.
            volumeService.SetDeviceMute(speechOutputId, false);

            var volume = volumeService.GetDeviceVolume(speechOutputId);
            // At or above 1 there is nothing to raise, so the command stops after unmuting.
            if (volume >= 1f)
            {
                return;
            }

            // For example, 0.95 plus 0.1 gives 1.05, which is clamped to 1.
            newVolume = volume + delta;
            if (newVolume > 1f)
            {
                newVolume = 1f;
            }

            // A constant false validator means no dialog is shown and the change completes before
            // SafeChangeVolume returns.
            SafeChangeVolume(
                showAlertValidatorFunc: () => false,
                performChangeAction: () =>
                {
                    volumeService.SetDeviceVolume(speechOutputId, newVolume);
                }
            );
        }
    }
}
