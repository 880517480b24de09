/*
 * Does nothing when executed; its only effect comes from reporting that it participates in and
 * extends visit mode. With no parameters, any two instances are equal.
 */
using Snap.Core.EntityModel;
using Snap.Core.Locale;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Extends nested visit mode.
    /// </summary>
    [Command(nameof(Strings.ExtendVisitCmdNameKey), nameof(Strings.ExtendVisitCmdDescKey), CommandCategoryType.Navigation)]
    public class ExtendVisitCommand : CommandHandlerGeneric
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode => true;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode => true;

        /// <inheritdoc/>
        public override void Execute()
        {
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // A type match is enough for equality.
            return other is ExtendVisitCommand;
        }
    }
}
