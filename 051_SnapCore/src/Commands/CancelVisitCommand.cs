/*
 * Navigation command that ends a visit in progress on the page set. It has no parameters, so
 * copying does nothing and any two instances are equal.
 */
using Snap.Core.EntityModel;
using Snap.Core.Locale;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.CancelVisitCmdNameKey), nameof(Strings.CancelVisitCmdDescKey),
        CommandCategoryType.Navigation, scope: CommandScope.System)]
    public class CancelVisitCommand : CommandHandler<IPageSet>
    {
        /// <summary>
        /// It stays out of visit mode and does not extend it.
        /// </summary>
        public override bool ParticipatesInVisitMode => false;
        public override bool ExtendsVisitMode => false;

        public override void Execute(IPageSet pageSet)
        {
            pageSet.Navigator.CancelVisit();
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        public override bool Equals(CommandHandler other)
        {
            return other is CancelVisitCommand;
        }
    }
}
