/*
 * Sets the speech output device's volume to a fixed percentage. The VolumeCommand base calls
 * Execute with a volume service. Execute resolves the device id from the current user's settings,
 * unmutes that device, and then hands the volume change to SafeChangeVolume together with a check
 * for crossing the alert threshold. VolumePercent is the only parameter copied and compared, and
 * it also appears in the auto-populate label.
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
    [Command(nameof(Strings.SetVolumeCustomCmdNameKey), nameof(Strings.SetVolumeCustomDescNameKey), CommandCategoryType.VolumeControl)]
    public class SetVolume : VolumeCommand<SetVolume>, IButtonAutoPopulator
    {
        private const int SetVolumeSymbolId = 43756;

        /// <summary>
        /// Defaults to 50. No range is enforced in this class.
        /// </summary>
        private int _volumePercent = 50;

        public override bool ParticipatesInVisitMode => true;

        public override bool ExtendsVisitMode => false;

        public int VolumePercent
        {
            get => _volumePercent;
            set
            {
                if (_volumePercent == value) return;

                _volumePercent = value;
                OnPropertyChanged(nameof(VolumePercent));
            }
        }

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // For example, 75 gives the localized command name followed by " 75%".
            return Localizer.Instance.Localize(Strings.SetVolumeCustomCmdNameKey, languageModel.CultureInfo) + $" {_volumePercent}%";
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("volume_2.emf");
            return SymbolLibrary.FactoryLibrarySymbolImage(SetVolumeSymbolId, () => image.Data); 
        }
        
        public override bool Equals(CommandHandler other)
        {
            if (!(other is SetVolume setVolumeCommand))
            {
                return false;
            }

            return VolumePercent == setVolumeCommand.VolumePercent;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is SetVolume setVolumeCommand))
            {
                return;
            }

            setVolumeCommand.VolumePercent = VolumePercent;
        }

        protected override void Execute(IVolumeService volumeService)
        {
            // A missing user or settings, or a null device id, yields "" as the device id.
            var deviceId = CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.Settings?.SpeechOutputDeviceId ?? "";
            // Read before anything changes, so the threshold check compares the true old level
            // with the new one.
            var oldVolume = volumeService.GetDeviceVolume(deviceId);
            // Scales the percentage to a fraction, so 75 becomes 0.75f.
            var newVolume = VolumePercent / 100.0f;

            // Unmuting happens first and does not depend on SafeChangeVolume's decision.
            volumeService.SetDeviceMute(deviceId, false);

            // Both steps are passed as delegates, leaving SafeChangeVolume to decide whether the
            // new volume is applied.
            SafeChangeVolume(() => IsVolumeCrossingAlertThreshold(oldVolume, newVolume), () => volumeService.SetDeviceVolume(deviceId, newVolume));
            
        }
    }
}
