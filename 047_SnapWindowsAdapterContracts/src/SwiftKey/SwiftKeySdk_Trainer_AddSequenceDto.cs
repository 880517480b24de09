/*
 * Names the session and sequence handles of SwiftKeySdk_Trainer_AddSequence.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Trainer_AddSequenceDto
    {
        public Guid SessionId { get; set; }
        public Guid SequenceId { get; set; }
    }
}
