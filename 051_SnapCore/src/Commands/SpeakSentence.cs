/*
 * Makes the message window speak only its current sentence, tagging the utterance as
 * SpeakCurrentSentence. It keeps no parameters, so every instance is equal and deep copy is empty.
 * Unlike SpeakMessageWindow, it takes part in visit mode.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.SpeakSentenceCmdNameKey2), nameof(Strings.SpeakSentenceCmdDescKey2), CommandCategoryType.Speaking)]
    public class SpeakSentence : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int SpeakSymbolId = 43611;

        public override bool ParticipatesInVisitMode => true;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(Strings.SpeakSentenceCmdNameKey2, languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Same speak symbol id as SpeakMessageWindow, so both commands auto-populate with the
            // same picture.
            return pageSet.GetImage(0, SpeakSymbolId);
        }

        public override void Execute(IPageSet pageSet)
        {
            // The utterance type is passed along so the message window can tell this request apart
            // from other speech.
            pageSet.MessageWindow.SpeakCurrentSentence(UtteranceType.SpeakCurrentSentence);
        }

        public override bool Equals(CommandHandler other)
        {
            return other is SpeakSentence;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <summary>
        /// Always reports sound, whatever button is passed.
        /// </summary>
        public override bool WillProduceSound(Button button)
        {
            return true;
        }
    }
}
