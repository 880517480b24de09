/*
 * Holds the session handle and text for SwiftKeySdk_Tokenizer_Split.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Tokenizer_SplitDto
    {
        public Guid SessionId { get; set; }
        public string Value { get; set; }
    }
}
