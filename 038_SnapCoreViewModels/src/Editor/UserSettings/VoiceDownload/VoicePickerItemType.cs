/*
 * Kinds of entries a voice picker list can hold, from installed to purchasable.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public enum VoicePickerItemType
{
	Installed,
	Downloadable,
	Link,
	Message,
	Purchasable,
	WelderiaMov,
    PersonalVoice
}
