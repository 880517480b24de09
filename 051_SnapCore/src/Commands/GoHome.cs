/*
 * A navigation command that sends the page set's navigator to its home page. As a searchable
 * linking command, every instance links to the same fixed home-page id from the page-set search
 * engine, whatever page set is passed in. It reports a screen change only when the navigator is
 * not already on the home page.
 */
using System;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("GoHomeCmdNameKey", "GoHomeCmdDescKey", CommandCategoryType.Navigation)]
    public class GoHome : CommandHandler<IPageSet>, ISearchableLinkingCommand, IButtonAutoPopulator, ICommandFlagsProvider
    {
        private const int HomeSymbolId = 43607;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("GoHomeCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {

            // Unlike the go-back command, there is no right-to-left variant, so every culture gets
            // the same symbol.
            return pageSet.GetImage(0, HomeSymbolId);
        }

        [JsonIgnore]
        public ButtonCommandFlags CommandFlags => ButtonCommandFlags.NavigateIcon;

        public Guid GetLinkedPageUniqueId(IPageSet pageSet)
        {
            // The page set argument is ignored; the id is a shared constant.
            return PageSetSearchEngine.SearchableHomePageUniqueId;
        }

        public override bool WillChangeScreen(Button button)
        {
            // Reads the navigator of the page set that owns the button.
            return !button.Page.PageSet.Navigator.IsOnPageSetHome;
        }

        public override void Execute(IPageSet pageSet)
        {
            pageSet.Navigator.GoHome();
        }

        public override bool Equals(CommandHandler other)
        {
            return other is GoHome;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
