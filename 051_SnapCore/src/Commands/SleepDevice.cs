/*
 * Asks the power service to put the device to sleep. The service is resolved on first use and
 * cached in _powerService. There are no parameters, so every instance equals every other and deep
 * copy does nothing.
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
    [Command(nameof(Strings.SleepDeviceCmdNameKey), nameof(Strings.SleepDeviceCmdDescKey), CommandCategoryType.Device, true)]
    public class SleepDevice : CommandHandlerGeneric, IButtonAutoPopulator
    {
        private const int SleepDeviceImageId = 43617;

        private IPowerService _powerService;

        public override bool ParticipatesInVisitMode => false;

        public override bool ExtendsVisitMode => false;

        /// <summary>
        /// The first access resolves the service and caches it for later calls.
        /// </summary>
        private IPowerService PowerService => _powerService ?? (_powerService = CoreIoc.Provider.Resolve<IPowerService>());

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            var image = resourceService.GetImage("sleep.emf");
            // The lambda defers reading the bundled image's data until the symbol needs it.
            return SymbolLibrary.FactoryLibrarySymbolImage(SleepDeviceImageId, () => image.Data);
        }

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(Strings.SleepDeviceCmdNameKey, languageModel.CultureInfo);
        }

        public override void Execute()
        {
            // Only a request is made here. What follows is up to the power service.
            PowerService.RequestSleep();
        }


        /// <summary>
        /// Nothing to copy, because the command has no parameters.
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        public override bool Equals(CommandHandler other)
        {
            return other is SleepDevice;
        }
    }
}
