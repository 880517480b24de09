using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

/// <summary>
/// Downloadable voice entry whose Type marks it as an WelderiaMov voice.
/// </summary>
public sealed class WelderiaMovVoicePickerItemInfo : DownloadableVoicePickerItemInfo
{
    public WelderiaMovVoicePickerItemInfo(IDownloadableTtsVoiceInfo? voiceInfo) : base(voiceInfo)
    {
    }

    public WelderiaMovVoicePickerItemInfo(IInstallToken? installToken) : base(installToken)
    {
    }

    public override VoicePickerItemType Type => VoicePickerItemType.WelderiaMov;
}
