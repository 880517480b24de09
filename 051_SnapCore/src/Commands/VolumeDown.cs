/*
 * Lowers the speech output device's volume by VolumeDelta and clamps it at 0. The device is
 * unmuted first. A step that crosses the low-volume threshold goes through the confirmation dialog
 * in SafeChangeVolume; any other step is applied directly.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;
using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.VolumeDownCmdNameKey2), nameof(Strings.VolumeDownCmdDescKey2), CommandCategoryType.VolumeControl)]
    public class VolumeDown : VolumeCommand<VolumeDown>, IButtonAutoPopulator
    {
        private const int VolumeDownSymbolId = 43762;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("VolumeDownCmdNameKey2", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceDisplayImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("volume_down_3.emf");
            return SymbolLibrary.FactoryLibrarySymbolImage(VolumeDownSymbolId, () => resourceDisplayImage.Data);
        }

        /// <inheritdoc/>
        protected override void Execute(IVolumeService volumeService)
        {
            const float delta = VolumeDelta;
            float newVolume;
            var userService = CoreIoc.Provider.Resolve<IUserService>();
            var user = userService.CurrentUser;

            // With no user or settings, an empty device id is passed to the volume service as it
            // stands.
            var speechOutputId = user?.Settings?.SpeechOutputDeviceId ?? "";

            // Unmuting happens before any check, so it takes effect even when the volume is
            // already 0 or the dialog is later cancelled.
            volumeService.SetDeviceMute(speechOutputId, false);

            var volume = volumeService.GetDeviceVolume(speechOutputId);

            // At or below 0 there is nothing to lower, so the command stops after unmuting.
            if (volume <= 0)
            {
                return;
            }

            // For example, 0.05 minus 0.1 gives -0.05, which is clamped to 0.
            newVolume = volume - delta;
            if (newVolume < 0f)
            {
                newVolume = 0f;
            }

            // For example, 0.3 to about 0.2 prompts for confirmation, while 0.5 to 0.4 is applied
            // at once.
            SafeChangeVolume(
                showAlertValidatorFunc: () => IsVolumeCrossingAlertThreshold(oldVolume: volume, newVolume: newVolume),
                performChangeAction: () =>
                {
                    volumeService.SetDeviceVolume(speechOutputId, newVolume);
                }
            );
        }
    }
}
