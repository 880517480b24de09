/*
 * Picker row for a voice that is already installed, wrapping its TtsVoiceInfo. Previews play
 * through the preview service at the rate and volume given at construction. Uninstall releases any
 * preview token before asking the ISnapSas service to remove the voice.
 */
using MvvmCross.Commands;

using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Tts;

using Briteza.Tts;
using PropertyChanged;

using System;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Represents the truth for an installed voice
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public sealed class InstalledVoicePickerItemInfo : InstalledOrDownloadableVoicePickerItemBase
    {
        private readonly TtsVoiceInfo _basicInfo;
        private readonly IVoicePreviewService _previewService;
        private readonly float? _voicePreviewRate;
        private readonly float? _voicePreviewVolume;

        private bool _canUninstall;

        public InstalledVoicePickerItemInfo(TtsVoiceInfo voiceInfo, float? voicePreviewRate, float? voicePreviewVolume)
            : base(voiceInfo.DisplayName, voiceInfo.EngineUid, voiceInfo.Language, voiceInfo.Age, voiceInfo.Gender)
        {
            _previewService = CoreIoc.Provider.Resolve<IVoicePreviewService>();
            _basicInfo = voiceInfo;
            _voicePreviewRate = voicePreviewRate;
            _voicePreviewVolume = voicePreviewVolume;

            // The can-execute check reads CanUninstall, so the command is enabled only after the
            // owner sets that flag.
            Uninstall = new MvxCommand(() =>
            {
                _previewToken?.Dispose();
                _previewToken = null;
                CoreIoc.Provider.Resolve<ISnapSas>().UninstallVoice(_basicInfo);
            }, () => CanUninstall);

            // Called in the constructor so DescriptionText is filled before the row is shown.
            Localize();
        }

        public override VoicePickerItemType Type => VoicePickerItemType.Installed;
        [DoNotCheckEquality]
        public bool CanUninstall
        {
            get => _canUninstall;
            set
            {
                // Raises CanExecuteChanged on every set, even when the value does not change.
                _canUninstall = value;
                Uninstall.RaiseCanExecuteChanged();
            }
        }
        public IMvxCommand Uninstall { get; }

        /// <summary>
        /// Returns the same TtsVoiceInfo instance given to the constructor.
        /// </summary>
        public TtsVoiceInfo AsTtsVoiceInfo()
        {
            return _basicInfo;
        }

        protected override IVoicePreviewToken StartPlayingPreview()
        {
            // The base callbacks are passed in, so state changes reach the UI thread and the token
            // is cleared when playback ends.
            return _previewService.StartPlayingPreview(_basicInfo, _voicePreviewRate, _voicePreviewVolume, OnPreviewStateChanged, OnPreviewDonePlaying);
        }
    }
}
