/*
 * Makes the page set's message window speak its contents. It keeps no parameters, so every
 * instance is equal to every other and deep copy is empty. Unlike SpeakSentence, it does not take
 * part in visit mode.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.SpeakMessageWindowCmdNameKey), nameof(Strings.SpeakMessageWindowCmdDescKey), CommandCategoryType.Speaking)]
    public class SpeakMessageWindow : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int SpeakSymbolId = 43611;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(Strings.SpeakMessageWindowCmdNameKey, languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Uses the same speak symbol id as SpeakSentence.
            return pageSet.GetImage(0, SpeakSymbolId);
        }

        public override void Execute(IPageSet pageSet)
        {
            // How much text is spoken, and how, is left entirely to the message window.
            pageSet.MessageWindow.Speak();
        }

        public override bool Equals(CommandHandler other)
        {
            return other is SpeakMessageWindow;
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
