using System.Collections.Immutable;
using Snap.Core.Commands;

namespace Snap.Core.EntityModel
{
    /// <summary>
    ///     Represents a CommandSequence detected to have a declarative conflict.
    /// </summary>
    public class ConflictedCommandSequence : CommandSequence
    {
        /// <summary>
        /// The stub is added through Commands, so it gets this sequence as its parent, and a
        /// conflicted sequence is never empty. The stub's Equals treats any two stubs as equal, and
        /// it has no parameters to copy.
        /// </summary>
        public ConflictedCommandSequence() { Commands.Add(new ConflictedCommandStub()); }

        /// <summary>
        ///     Represents a Command Handler that is the stub which will show up in a stored Meta-Data for a
        ///     conflicted button.
        /// </summary>
        [RuntimeCommand]
        [Command("ConflictingActionsCmdNameKey", "ConflictedActionDesc", CommandCategoryType.None, hidden: true)]
        public class ConflictedCommandStub : CommandHandler
        {
            /// <inheritdoc />
            public override bool ParticipatesInVisitMode => true;

            /// <inheritdoc />
            public override bool ExtendsVisitMode => false;

            /// <inheritdoc />
            public override bool Equals(CommandHandler other) { return other is ConflictedCommandStub; }

            /// <inheritdoc />
            public override void DeepCopyParameters(CommandHandler dstCommandHandler) { }
        }
    }
}
