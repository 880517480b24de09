/*
 * A system-scope command that launches one fixed whitelisted application, held in a static
 * instance shared by every handler of this type. It takes no parameters, so all instances are
 * equal and copying transfers nothing. The label is localized, and the icon comes from the page
 * set's symbol lookup. Execute starts the launch without awaiting it.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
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
    [Command("LaunchCommunicatorCmdNameKey", "LaunchCommunicatorCmdDescKey", CommandCategoryType.LaunchApps, true, CommandScope.System)]
    public class LaunchCommunicator : CommandHandlerGeneric, IButtonAutoPopulator
    {
        /// <summary>
        /// Created once for the type, with a null second argument, and reused on every Execute.
        /// </summary>
        private static LaunchableWhitelistApplication Communicator { get; } = new LaunchableWhitelistApplication(WhitelistApplication.Communicator5, null);
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<LaunchCommunicator>>();

        private const int CommunicatorSymbolId = 2810;

        public LaunchCommunicator()
        {
        }

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("LaunchCommunicatorCmdNameKey", languageModel.CultureInfo);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(0, CommunicatorSymbolId);
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        public override bool Equals(CommandHandler other)
        {
            return other is LaunchCommunicator;
        }

        public override void Execute()
        {
            // The launch task goes to FireAndForget with the logger, so Execute returns without
            // waiting on it.
            Communicator.Launch().FireAndForget(_logger);
        }
    }
}
