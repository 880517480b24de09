/*
 * Binding converter for VoiceAge values, with all of its behaviour inherited from the generic enum
 * converter.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    using Snap.Core.EntityModel;
    using Snap.Core.ViewModels.Converters;
    using Briteza.Tts;

    public class VoiceAgeValueConverter : MvxEnumValueConverter<VoiceAge>
    {
        public VoiceAgeValueConverter()
        {
        }
    }
}
