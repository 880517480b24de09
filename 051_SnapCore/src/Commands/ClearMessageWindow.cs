/*
 * Command that clears the page set's message window. It also supplies a localized label and a
 * symbol image when a button is auto-populated with it.
 */
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    // The ClearMessageWindow is used to clear the message window.
    [Command(nameof(Strings.ClearMessageWindowCmdNameKey), nameof(Strings.ClearMessageWindowCmdDescKey),
        CommandCategoryType.MessageWindow, scope: CommandScope.System)]
    public class ClearMessageWindow : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int ClearSymbolId = 43603;
        private const int ClearRightSymbolId = 190000;

        public override bool ParticipatesInVisitMode => false;
        public override bool ExtendsVisitMode => false;

        /// <summary>
        /// The label is the command's name key localized into the language model's culture.
        /// </summary>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(nameof(Strings.ClearMessageWindowCmdNameKey),
                languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Left-to-right cultures use the library symbol from the page set. Right-to-left
            // cultures build a library symbol image from a bundled resource under its own symbol
            // id, with the resource data read through a delegate.
            if (!languageModel.CultureInfo.TextInfo.IsRightToLeft)
            {
                return pageSet.GetImage(0, ClearSymbolId);
            }

            var imagePath = CoreIoc.Provider.Resolve<IResourceService>().GetImage("clear_rtl_190000.emf");
            var image = SymbolLibrary.FactoryLibrarySymbolImage(ClearRightSymbolId, () => imagePath.Data);
           
            return image;
        }

        public override void Execute(IPageSet pageSet)
        {
            pageSet.MessageWindow.Clear();
        }

        public override bool Equals(CommandHandler other)
        {
            return other is ClearMessageWindow;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
