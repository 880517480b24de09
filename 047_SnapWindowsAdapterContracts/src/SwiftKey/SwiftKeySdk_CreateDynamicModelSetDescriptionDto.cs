/*
 * Carries the four parameters of SwiftKeySdk_CreateDynamicModelSetDescription as named properties,
 * in the same order.
 */
namespace Snap.Windows.Adapter.Contracts.SwiftKey
{
    public class SwiftKeySdk_CreateDynamicModelSetDescriptionDto
    {
        public string FilePath { get; set; }
        public int NgramOrder { get; set; }
        public string[] Tags { get; set; }
        public AdapterDynamicModelType ModelType { get; set; }
    }
}
