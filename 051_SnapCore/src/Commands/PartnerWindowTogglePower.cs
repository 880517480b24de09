/*
 * Defines a command that flips the secondary display between enabled and disabled. If the device
 * has no secondary display, it queues a not-supported notification instead. The display controller
 * is resolved lazily from the container and cached per instance. Unlike the brightness commands,
 * it offers no auto-populate label or image.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Services;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Toggle the power of the partner window.
    /// </summary>
    [Command(
        "PartnerWindowTogglePowerCmdNameKey",
        "PartnerWindowTogglePowerCmdDescKey",
        CommandCategoryType.PartnerWindow,
        false,
        CommandScope.System)]
    public class PartnerWindowTogglePower : CommandHandler<IPageSet>
    {
        /// <summary>
        /// This field is null until SecondaryDisplayController first resolves the controller.
        /// </summary>
        private ISecondaryDisplayController _secondaryDisplayController;

        private ISecondaryDisplayController SecondaryDisplayController
        {
            get
            {
                // The first access resolves the controller from the container, and later accesses
                // reuse it.
                return 
                    _secondaryDisplayController ?? 
                    (_secondaryDisplayController = CoreIoc.Provider.Resolve<ISecondaryDisplayController>());
            }
        }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            // It takes part in visit mode but does not extend it.
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is PartnerWindowTogglePower;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet currentPageSet)
        {
            // No secondary display means a notification is queued and the power state is left
            // alone.
            if (!SecondaryDisplayController.HasSecondaryDisplay)
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(
                    UINotification.Create(Strings.OperationNotSupportedOnDevice));
                return;
            }

            // The current state is read and its negation written back, so enabled becomes disabled
            // and disabled becomes enabled.
            SecondaryDisplayController.Enabled = !SecondaryDisplayController.Enabled;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
