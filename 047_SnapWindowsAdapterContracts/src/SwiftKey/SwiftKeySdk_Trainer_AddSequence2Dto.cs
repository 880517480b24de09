/*
 * Names the session, sequence and tag selector handles of SwiftKeySdk_Trainer_AddSequence2.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Trainer_AddSequence2Dto
    {
        public Guid SessionId { get; set; }
        public Guid SequenceId { get; set; }
        public Guid TagSelectorId { get; set; }
    }
}
