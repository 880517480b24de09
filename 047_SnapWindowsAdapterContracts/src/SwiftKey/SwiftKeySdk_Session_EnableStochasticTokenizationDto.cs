/*
 * Pairs a session handle with the flag for SwiftKeySdk_Session_EnableStochasticTokenization.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Session_EnableStochasticTokenizationDto
    {
        public Guid SessionId { get; set; }
        public bool Enable { get; set; }
    }
}
