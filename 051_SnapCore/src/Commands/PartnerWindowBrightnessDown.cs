/*
 * Defines a command that lowers the brightness of the secondary display by a fixed step. When the
 * device has no secondary display, it queues a not-supported notification instead. The display
 * controller is resolved from the container on first use and cached in the instance. Auto-populate
 * gives a localized label and a symbol built from a bundled EMF resource under a fixed library id.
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
    /// Reduce the brightness of the partner window.
    /// </summary>
    [Command(
        "PartnerWindowBrightnessDownCmdNameKey",
        "PartnerWindowBrightnessDownCmdDescKey",
        CommandCategoryType.PartnerWindow,
        false,
        CommandScope.System)]
    public class PartnerWindowBrightnessDown : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private const int BrightnessSymbolId = 43773;
        /// <summary>
        /// This field is filled lazily by SecondaryDisplayController and stays null until a member
        /// that needs the controller runs.
        /// </summary>
        private ISecondaryDisplayController _secondaryDisplayController;

        private ISecondaryDisplayController SecondaryDisplayController
        {
            get
            {
                // The controller is resolved at most once per instance while the resolve returns
                // non-null, and later reads reuse it.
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
            return Localizer.Instance.Localize("PartnerWindowBrightnessDownCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The resource is resolved here, but its Data is read only when the symbol factory
            // invokes the lambda.
            var resource = CoreIoc.Provider.Resolve<IResourceService>()
                .GetImage("partner_window_brightness_down_3.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(BrightnessSymbolId, () => resource.Data);
        }

        #endregion

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is PartnerWindowBrightnessDown;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet currentPageSet)
        {
            // Without a secondary display the user sees a notification rather than nothing, and
            // the brightness is left untouched.
            if (!SecondaryDisplayController.HasSecondaryDisplay)
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(
                    UINotification.Create(Strings.OperationNotSupportedOnDevice));
                return;
            }

            // Each press subtracts 0.1, so 0.5 becomes 0.4. This method applies no lower bound to
            // the result.
            SecondaryDisplayController.Brightness = SecondaryDisplayController.Brightness - 0.1f;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
