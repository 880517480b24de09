/*
 * Binding converter for VoiceGender values, with no behaviour of its own beyond the generic enum
 * converter it extends.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    using Snap.Core.EntityModel;
    using Snap.Core.ViewModels.Converters;
    using Briteza.Tts;

    public class VoiceGenderValueConverter : MvxEnumValueConverter<VoiceGender>
    {
        public VoiceGenderValueConverter()
        {
        }
    }
}
