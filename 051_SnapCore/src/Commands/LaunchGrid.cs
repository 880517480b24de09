/*
 * A system-scope command that launches a fixed whitelisted application through a static launcher
 * shared by every instance. Its icon comes from an embedded resource registered under a fixed
 * symbol id, unlike the communicator command, which asks the page set. With no parameters, every
 * instance equals every other and copying does nothing. Execute starts the launch without awaiting
 * it.
 */
using Snap.Core.Common;
using Microsoft.Extensions.Logging;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.Device;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("LaunchGridCmdNameKey", "LaunchGridCmdDescKey", CommandCategoryType.LaunchApps, true, CommandScope.System)]
    public class LaunchGrid : CommandHandlerGeneric, IButtonAutoPopulator
    {
        /// <summary>
        /// Built once for the type and reused for every launch.
        /// </summary>
        private static LaunchableWhitelistApplication Grid3 { get; } = new LaunchableWhitelistApplication(WhitelistApplication.Grid3, null);
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<LaunchGrid>>();

        private const int GridSymbolId = 43614;

        public LaunchGrid()
        {
        }

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("LaunchGridCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // The resource is fetched on every call; only reading its data is deferred to the
            // delegate.
            var image = resourceService.GetImage("launch grid 3.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(GridSymbolId, () => image.Data);
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        public override bool Equals(CommandHandler other)
        {
            return other is LaunchGrid;
        }

        public override void Execute()
        {
            Grid3.Launch().FireAndForget(_logger);
        }
    }
}
