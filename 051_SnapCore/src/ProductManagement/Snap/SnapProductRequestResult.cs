using System.Collections.Generic;

namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// Result of a store query for one Snap product: the store item asked for and the Snap product
    /// the store's answer matches (Unknown when it answered with anything but that one item).
    /// </summary>
    public class SnapProductRequestResult : SnapAppStoreProductRequestResult
    {
        public SnapProductRequestResult(SnapProduct snapProduct, SnapAppStoreProductType snapAppStoreProductType, IReadOnlyList<SnapAppStoreProduct> products, bool success, string localizedError)
            : base(products, success, localizedError)
        {
            SnapProduct = snapProduct;
            SnapAppStoreProductType = snapAppStoreProductType;
        }

        public SnapProduct SnapProduct { get; }

        public SnapAppStoreProductType SnapAppStoreProductType { get; }
    }
}
