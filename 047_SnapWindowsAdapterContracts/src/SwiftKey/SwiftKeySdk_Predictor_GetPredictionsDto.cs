/*
 * Holds the three Guid handles passed to SwiftKeySdk_Predictor_GetPredictions.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_Predictor_GetPredictionsDto
    {
        public Guid SessionId { get; set; }
        public Guid ContextId { get; set; }
        public Guid ResultsFilterId { get; set; }
    }
}
