/*
 * Opens the page set's share feature by running its ShareCommand. It stores no parameters, so
 * every instance equals every other and deep copy has nothing to do. For right-to-left cultures
 * the auto-populate image switches to a mirrored symbol.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.ShareCmdNameKey3), nameof(Strings.ShareCmdDescKey2), CommandCategoryType.MessageWindow, false, CommandScope.PageSet)]
    public class Share : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int ShareSymbolId = 43610;

        private const int ShareRightSymbolId = 190028;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(Strings.ShareCmdNameKey3, languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Left-to-right cultures take the share symbol from the page set. Right-to-left
            // cultures load the bundled file and wrap it with ShareRightSymbolId.
            if (!languageModel.CultureInfo.TextInfo.IsRightToLeft)
            {
                return pageSet.GetImage(0, ShareSymbolId);
            }
            else
            {
                var resourceService = Ioc.CoreIoc.Provider.Resolve<IResourceService>();
                var image = resourceService.GetImage("share_rtl_190028.emf");
                return SymbolLibrary.FactoryLibrarySymbolImage(ShareRightSymbolId, () => image.Data);
            }
            
        }

        /// <summary>
        /// Reports a screen change for every button, without inspecting it.
        /// </summary>
        public override bool WillChangeScreen(Button button)
        {
            return true;
        }

        public override void Execute(IPageSet pageSet)
        {
            // Runs the page set's command with a null parameter.
            pageSet.ShareCommand.Execute(null);
        }

        public override bool Equals(CommandHandler other)
        {
            return other is Share;
        }

        /// <summary>
        /// Nothing to copy, because the command has no parameters.
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
