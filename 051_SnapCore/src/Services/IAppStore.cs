using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// The platform's app store: product lookups, purchases and restores, with events for their
    /// outcome. Product ids are the store's own.
    /// </summary>
    public interface IAppStore
    {
        event OnTransactionEvent TransactionCompleted;

        event OnTransactionFailed TransactionFailed;

        event OnTransactionEvent TransactionInProgress;

        event OnRestoreCompleted RestoreCompleted;

        event OnRestoreFailed RestoreFailed;

        bool CanShowStore { get; }

        Task<bool> IsProductPurchasedAsync(string productId);

        Task<ProductRequestResult> RequestProductsAsync(IEnumerable<string> productIds);

        Task PurchaseProductAsync(string productId);

        Task RestorePurchasesAsync();

        /// <summary>
        /// The version of the program first bought by the user.
        /// </summary>
        Task<Version> GetOriginalApplicationVersionAsync();
    }
}
