/*
 * Picker entry of type Purchasable, built from a downloadable voice's name, engine, language, age
 * and gender and ready to preview at once. A preview plays only when the voice info is a
 * DownloadableTtsVoiceInfo; otherwise StartPlayingPreview returns null and nothing is played.
 */
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public sealed class PurchasableVoicePickerItemInfo : InstalledOrDownloadableVoicePickerItemBase
{
	public override VoicePickerItemType Type => VoicePickerItemType.Purchasable;

	private readonly DownloadableTtsVoiceInfo? _voiceInfo;

	public PurchasableVoicePickerItemInfo(IDownloadableTtsVoiceInfo voiceInfo) : base(voiceInfo.DisplayName, voiceInfo.EngineId, voiceInfo.LanguageCode,
		voiceInfo.Age, voiceInfo.Gender)
	{
		_voiceInfo = voiceInfo as DownloadableTtsVoiceInfo;
		PreviewState = VoicePreviewState.ReadyToPlay;

		Localize();
	}

	protected override IVoicePreviewToken? StartPlayingPreview() =>
		_voiceInfo is null
			? null
			: CoreIoc.Provider.Resolve<IVoicePreviewService>().StartPlayingPreview(_voiceInfo, OnPreviewStateChanged, OnPreviewDonePlaying);
}
