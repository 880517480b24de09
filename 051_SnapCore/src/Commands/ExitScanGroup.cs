using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.Access.BasicAccess;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Exit the scan group command
    /// </summary>
    [Command(nameof(Strings.ExitScanGroupCmdNameKey), nameof(Strings.ExitScanGroupCmdDescKey), CommandCategoryType.PowerUser)]
    public class ExitScanGroup : CommandHandler<IPageSet>
    {
        /// <inheritdoc/>
        public override bool ExtendsVisitMode => false;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode => false;

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // There are no parameters, so any two instances are equal.
            return other is ExitScanGroup;
        }

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            // This does nothing unless the user's access method is scanning. The two notifications
            // below must stay in order: clearing first lets the re-entry restart from the top.
            if (!(pageSet.User.AccessMethod is ScanningAccessMethod accessMethod))
            {
                return;
            }

            // this will stop the scanning timer and clear the last scanned item.  the next time we enter a page, we will
            // restart at the top of the traversal graph.
            accessMethod.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.PageChangeStarted, null);

            // we need to indicate this is a new page even if it is the same page. this has the effect of stopping/starting
            // the timer.
            accessMethod.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.PageChangeEnded, null);
        }
    }
}
