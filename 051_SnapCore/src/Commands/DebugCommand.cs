/*
 * A button command holding one string, DebugMessage, and doing nothing when executed. The string
 * is marked with CommandParameterAttribute, so CommandLibrary lists it as a string-edited
 * parameter; it is also the only state copied and compared. It takes no part in visit mode.
 */
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using System;
namespace Snap.Core.Commands
{
    /// <summary>
    /// A command used to debug inputs and signals
    /// </summary>
    [Command(nameof(Strings.DebugCmdNameKey), nameof(Strings.DebugCmdDescKey), CommandCategoryType.PowerUser)]
    public class DebugCommand : CommandHandler<Button>
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode => false;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode => false;

        /// <summary>
        /// Create an instance
        /// </summary>
        public DebugCommand()
        {
        }

        /// <summary>
        /// Create an instance with a debug message
        /// </summary>
        public DebugCommand(string debugMessage)
        {
            // Goes through the setter, so a non-null message raises a change notification during
            // construction.
            DebugMessage = debugMessage;
        }

        /// <summary>
        /// Gets and sets the debug message
        /// </summary>
        [CommandParameterAttribute(nameof(Strings.DebugCmdParamMessageNameKey), nameof(Strings.DebugCmdParamMessageDescKey), CommandParameterEditorType.String)]
        public string DebugMessage
        {
            get
            {
                return _debugMessage;
            }
            set
            {
                // Ordinal comparison: "a" to "A" counts as a change and notifies; null to null
                // does not.
                if (string.Equals(_debugMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _debugMessage = value;
                OnPropertyChanged(CommandProperties.DebugMessage);
            }
        }

        private string _debugMessage;

        /// <summary>
        /// Executes this command
        /// </summary>
        public override void Execute(Button button)
        {
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is DebugCommand dst))
            {
                return;
            }

            // Assigned through the setter, so the destination notifies only if its message
            // differs.
            dst.DebugMessage = DebugMessage;
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            if (!(other is DebugCommand cmd))
            {
                return false;
            }

            // Ordinal and case-sensitive; two null messages are equal.
            return string.Equals(DebugMessage, cmd.DebugMessage, StringComparison.Ordinal);
        }
    }
}
