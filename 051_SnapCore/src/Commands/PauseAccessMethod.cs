using Briteza.Access;
using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
	/// <summary>
	/// Pauses the current access method
	/// </summary>
	[Command(
		"PauseAccessMethodCmdNameKey",
		"PauseAccessMethodCmdDescKey",
        CommandCategoryType.AccessMethod,
        hidden: false,
        CommandScope.System)]
	public class PauseAccessMethod : CommandHandler<IPageSet>
	{
        /// <inheritdoc />
        public override bool ParticipatesInVisitMode { get { return true; } }

        /// <inheritdoc />
        public override bool ExtendsVisitMode { get { return true; } }

        /// <summary>
        /// Pauses the current access method, or resumes it when it is paused.
        /// </summary>
        public override void Execute(IPageSet pageSet)
		{
            var accessMethod = pageSet.User.AccessMethod;
            // A missing access method, or one of the types that cannot be paused, makes the press
            // a no-op.
            if (accessMethod == null || !CanAccessMethodBePaused(accessMethod.Type)) return;

		    // This acts as a toggle; any state other than Paused or Started is left unchanged.
		    switch (accessMethod.State)
		    {
		        case AccessMethodState.Paused:
		            // Resuming goes through TryStart, and its result is not used here.
		            accessMethod.TryStart();
		            break;
		        case AccessMethodState.Started:
		            accessMethod.Pause();
		            break;
		    }
		}

        /// <summary>
        /// Test for equality with another command handler
        /// </summary>
        public override bool Equals(CommandHandler other)
        {
            return other is PauseAccessMethod;
        }

        /// <summary>
        /// Set the specified destination command handler's command parameters
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <summary>
        /// Checks if the given access method type can be paused.
        /// </summary>
        public static bool CanAccessMethodBePaused(AccessMethodType type)
        {
            // Only these types are excluded, so any other type, including one added later,
            // counts as pausable.
            return type != AccessMethodType.Touch &&
                    type != AccessMethodType.MouseDwell &&
                    type != AccessMethodType.Touch &&
                    type != AccessMethodType.MouseDwell;
        }
    }
}
