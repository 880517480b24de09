/*
 * Defines a parameterless device command that asks the power service to restart the device. It
 * takes no target, runs outside visit mode, and offers a localized label plus a symbol built from
 * a bundled EMF resource under a fixed library id. The power service is resolved on first use and
 * cached per instance.
 */
using Snap.Core.Common;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Schedules a device restart.
    /// </summary>
    [Command(
        "RestartDeviceCmdNameKey",
        "RestartDeviceCmdDescKey",
        CommandCategoryType.Device,
        false,
        CommandScope.System)]
    public class RestartDevice : CommandHandlerGeneric, IButtonAutoPopulator
    {
        private const int RestartDeviceImageId = 43615;

        /// <summary>
        /// This field is null until the PowerService property first resolves it.
        /// </summary>
        private IPowerService _powerService;


        /// <inheritdoc />
        public override bool ParticipatesInVisitMode
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override bool ExtendsVisitMode
        {
            get { return false; }
        }

        private IPowerService PowerService
        {
            // The first read resolves the service from the container, and later reads reuse the
            // same instance.
            get { return _powerService ?? (_powerService = CoreIoc.Provider.Resolve<IPowerService>()); }
        }


        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            var resource = CoreIoc.Provider.Resolve<IResourceService>().GetImage("restart.emf");
            // The resource bytes are read only when the factory invokes the lambda, not at this
            // call.
            return SymbolLibrary.FactoryLibrarySymbolImage(RestartDeviceImageId, () => resource.Data);
        }

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("RestartDeviceCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public override void Execute()
        {
            // Execute only requests the restart; how and when it happens is up to the power
            // service.
            PowerService.RequestRestart();
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc />
        public override bool Equals(CommandHandler other)
        {
            return other is RestartDevice;
        }
    }
}
