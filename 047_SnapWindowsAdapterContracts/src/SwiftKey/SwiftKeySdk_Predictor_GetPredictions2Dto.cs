/*
 * Holds the four arguments of SwiftKeySdk_Predictor_GetPredictions2: three Guid handles and
 * Context as plain text.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Predictor_GetPredictions2Dto
    {
        public Guid SessionId { get; set; }
        public Guid HistoryId { get; set; }
        public string Context { get; set; }
        public Guid ResultsFilterId { get; set; }
    }
}
