/*
 * Defines a command that raises the brightness of the secondary display by a fixed step. On a
 * device without a secondary display, it queues a not-supported notification instead. The
 * controller is looked up in the container the first time it is needed and kept in the instance.
 * Auto-populate returns a localized label and a symbol made from a bundled EMF resource under a
 * fixed library id.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Increase the brightness of the partner window.
    /// </summary>
    [Command(
        "PartnerWindowBrightnessUpCmdNameKey",
        "PartnerWindowBrightnessUpCmdDescKey",
        CommandCategoryType.PartnerWindow,
        false,
        CommandScope.System)]
    public class PartnerWindowBrightnessUp : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int BrightnessSymbolId = 43769;
        /// <summary>
        /// This field stays null until the SecondaryDisplayController property first resolves it.
        /// </summary>
        private ISecondaryDisplayController _secondaryDisplayController;

        private ISecondaryDisplayController SecondaryDisplayController
        {
            get
            {
                // Lazy resolve: the first read fetches the controller from the container, and
                // later reads return the cached instance.
                return 
                    _secondaryDisplayController ?? 
                    (_secondaryDisplayController = CoreIoc.Provider.Resolve<ISecondaryDisplayController>());
            }
        }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            get { return true; }
        }

        #region IButtonAutoPopulator

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("PartnerWindowBrightnessUpCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The image resource is looked up now, but its bytes are only pulled when the symbol
            // factory calls the lambda.
            var resource = CoreIoc.Provider.Resolve<IResourceService>()
                .GetImage("partner_window_brightness_up_3.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(BrightnessSymbolId, () => resource.Data);
        }

        #endregion

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is PartnerWindowBrightnessUp;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet currentPageSet)
        {
            // Without a secondary display, a not-supported notification is queued and the
            // brightness is not changed.
            if (!SecondaryDisplayController.HasSecondaryDisplay)
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(
                    UINotification.Create(Strings.OperationNotSupportedOnDevice));
                return;
            }

            // Each press adds 0.1, so 0.5 becomes 0.6. This method applies no upper bound to the
            // result.
            SecondaryDisplayController.Brightness = SecondaryDisplayController.Brightness + 0.1f;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
