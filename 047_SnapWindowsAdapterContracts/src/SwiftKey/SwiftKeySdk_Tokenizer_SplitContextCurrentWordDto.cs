/*
 * Bundles the four arguments of SwiftKeySdk_Tokenizer_SplitContextCurrentWord: session handle,
 * text, int context size and start-of-message flag.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Tokenizer_SplitContextCurrentWordDto
    {
        public Guid SessionId { get; set; }
        public string Value { get; set; }
        public int ContextSize { get; set; }
        public bool AtStartOfMessage { get; set; }
    }
}
