/*
 * Items for the import dialog's voice list. A shared base carries the display text and the voice
 * info. The voice item adds a language image and a description derived from that voice. The stub
 * carries localized "no results" text and no voice.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions
{
    using Snap.Core.Common;
    using Snap.Core.EntityModel;
    using Snap.Core.EntityModel.PronunciationExceptions;
    using Snap.Core.Locale;
    using Snap.Core.Services;
    using Snap.Core.Store;
    using Snap.Core.ViewModels.Common;
    using Briteza.Tts;

    public abstract class PronunciationExceptionImportItemBase
    {
        protected PronunciationExceptionImportItemBase(string displayText, TtsVoiceInfo voiceInfo)
        {
            this.DisplayText = displayText;
            this.VoiceInfo = voiceInfo;
        }

        public string DisplayText { get; }

        public TtsVoiceInfo VoiceInfo { get; }
    }

    public class PronunciationExceptionImportVoiceItem : PronunciationExceptionImportItemBase
    {
        /// <summary>
        /// voiceInfo must not be null, because its DisplayName is read before the base constructor
        /// runs.
        /// </summary>
        public PronunciationExceptionImportVoiceItem(TtsVoiceInfo voiceInfo) : base(voiceInfo.DisplayName, voiceInfo)
        {
            // The image is looked up from the voice's language code, display name and engine id.
            this.LanguageFlag = ResourceHelper.GetImageForLanguageCode(voiceInfo.Language, voiceInfo.DisplayName, voiceInfo.EngineUid);
            this.DescriptionText = voiceInfo.GetDescriptionText();
        }
        public IBritezaImage LanguageFlag { get; }
        public string DescriptionText { get; private set; }
    }

    public class NoPronunciationExceptionVoicesStub : PronunciationExceptionImportItemBase
    {
        /// <summary>
        /// VoiceInfo is null for this item, which separates it from real voice entries.
        /// </summary>
        public NoPronunciationExceptionVoicesStub() : base(Strings.NoResultsTitle, null)
        {
        }
    }
}
