/*
 * Bundles the six arguments of SwiftKeySdk_CreateResultsFilter as properties: the int Total and
 * five enum choices numbered by declaration order.
 */
namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_CreateResultsFilterDto
    {
        public int Total { get; set; }
        public AdapterCapitalizationHint CapitalizationHint { get; set; }
        public AdapterVerbatimMode VerbatimMode { get; set; }
        public AdapterPredictionMode PredictionMode { get; set; }
        public AdapterCorrectionMode CorrectionMode { get; set; }
        public AdapterPredictionSearchType SearchType { get; set; }
    }
}
