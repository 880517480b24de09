/*
 * A navigation command that calls the page set navigator's GoBack. For auto-population it gives a
 * localized label and chooses its icon by text direction: left-to-right cultures get a page-set
 * symbol, and right-to-left cultures get an embedded resource under a separate symbol id. It
 * reports a screen change only when the navigator can go back, and flags itself with the
 * back-navigation icon.
 */
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("GoBackCmdNameKey", "GoBackCmdDescKey", CommandCategoryType.Navigation)]
    public class GoBack : CommandHandler<IPageSet>, IButtonAutoPopulator, ICommandFlagsProvider
    {
        private const int GoBackSymbolId = 43602;

        private const int GoBackRightSymbolId = 190011;

        public override bool ParticipatesInVisitMode => true;

        public override bool ExtendsVisitMode => true;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("GoBackCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The text direction comes from the language model's culture, not from the page set.
            if (!languageModel.CultureInfo.TextInfo.IsRightToLeft)
            {
                return pageSet.GetImage(0, GoBackSymbolId);
            }

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("back_rtl_190011.emf");

            // The resource is fetched on each call; only reading its data is deferred to the
            // delegate.
            return SymbolLibrary.FactoryLibrarySymbolImage(GoBackRightSymbolId, () => image.Data);
        }
        [JsonIgnore]
        public ButtonCommandFlags CommandFlags => ButtonCommandFlags.NavigateBackIcon;
        public override bool WillChangeScreen(Button button)
        {
            // Uses the navigator of the page set that owns the button.
            return button.Page.PageSet.Navigator.CanNavigateBack();
        }

        public override void Execute(IPageSet pageSet)
        {
            pageSet.Navigator.GoBack();
        }

        public override bool Equals(CommandHandler other)
        {
            // There are no parameters, so all instances compare equal and copying does nothing.
            return other is GoBack;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
