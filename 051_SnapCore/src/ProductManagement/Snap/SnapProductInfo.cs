/*
 * Adds the matching SnapProduct value to a ProductInfo, keeping the base id, enabled flag and
 * source.
 */
namespace Snap.Core.ProductManagement.Snap {
    public class SnapProductInfo : ProductInfo {
        public SnapProductInfo(SnapProduct snapProduct, string productId, bool enabled, ProductSource source) : base(productId, enabled, source) {
            SnapProduct = snapProduct;
        }

        public SnapProduct SnapProduct {get;}
    }
}
