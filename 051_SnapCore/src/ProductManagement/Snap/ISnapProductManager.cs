using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// Knows which Snap products are enabled, joining all product sources.
    /// </summary>
    public interface ISnapProductManager
    {
        event OnSnapProductStateChanged SnapProductEnabled;

        event OnSnapProductStateChanged SnapProductDisabled;

        /// <summary>
        /// Raised when a product that is not enabled is tried (TryUseProduct).
        /// </summary>
        event OnProductEvent DisabledSnapProductTried;

        IEnumerable<string> ProductIdentifiers { get; }

        /// <summary>
        /// Runs <paramref name="useProduct"/> only when the product is enabled.
        /// </summary>
        bool TryUseProduct(SnapProduct product, Action useProduct);

        bool IsProductEnabled(SnapProduct product);

        Task<bool> IsProductEnabledAsync(SnapProduct product);

        /// <summary>
        /// True when every Snap product the app store product stands for is enabled.
        /// </summary>
        bool IsAppStoreProductStatisfied(SnapAppStoreProductType snapAppStoreProduct);

        void PowerUserForceDeleteReceipt();

        Task<string> DumpProductSources();

        void RegisterProductSource(IProductSource productSource, bool synchronizeReceipt = false);

        void UnRegisterProductSource(IProductSource productSource, bool synchronizeReceipt = false);
    }
}
