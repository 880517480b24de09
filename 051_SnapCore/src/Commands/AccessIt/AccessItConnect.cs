/*
 * Defines a system-scope command that asks the AccessIt service to connect a device. The call is
 * started without waiting, and the logger is passed to FireAndForget. Its auto-populated label is
 * the localized command name in the language model's culture. Its image is built from a bundled
 * resource image.
 */
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands.AccessIt
{
    [Command("AccessItConnectDeviceCmdName", "AccessItConnectDeviceCmdDesc", CommandCategoryType.AccessIt, hidden: false, CommandScope.System)]
    public class AccessItConnect : AccessItCommand<AccessItConnect, ILanguageModel>
    {
        /// <summary>
        /// Passed as the identifier to SymbolLibrary.FactoryLibrarySymbolImage when the image is
        /// built.
        /// </summary>
        private const int _connectAccessITID = 43618;
        /// <summary>
        /// Reports a screen change for every button, without inspecting it.
        /// </summary>
        public override bool WillChangeScreen(Button button)
        {
            return true;
        }

        public override void Execute(ILanguageModel languageModel)
        {
            AccessItService.TryConnectDevice().FireAndForget(Logger);
        }

        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("AccessItConnectDeviceCmdName", languageModel.CultureInfo);
        }

        public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var libSymbolImg = CoreIoc.Provider.Resolve<IResourceService>().GetImage($"accessit_connectTo.emf");
            // The image data is handed over as a lambda that reads the resource image, so the
            // bytes are only read when that lambda is invoked.
            var newImg = SymbolLibrary.FactoryLibrarySymbolImage(_connectAccessITID, () => libSymbolImg.Data);
            return newImg;
        }
    }
}
