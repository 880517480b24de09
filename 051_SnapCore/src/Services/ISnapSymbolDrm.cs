using Snap.Core.ProductManagement.Snap;

namespace Snap.Core.Services
{
    /// <summary>
    /// Symbol Digital Rights Management
    /// Interface for managing premium symbols
    /// </summary>
    public interface ISnapSymbolDrm
    {
        bool AreSymbolsInUseForProduct(SnapProduct product);
        /// <summary>
        /// A count version of AreSymbolsInUseForProduct; both work per product.
        /// </summary>
        int GetNSymbolsInUseForProduct(SnapProduct product);
        void ClearSymbolsInUseForProduct(SnapProduct product);
        /// <summary>
        /// Raised when premium symbol status changes, for example after
        /// ClearSymbolsInUseForProduct.
        /// </summary>
        event PremiumSymbolsStatusChanged PremiumSymbolsStatusChanged;
    }
}
