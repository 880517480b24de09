/*
 * Outcome of relinquishing purchases: product identifiers as strings, a success flag and a
 * localized error text, stored as given without cross-checks.
 */
namespace Snap.Core.Services
{
    using System.Collections.Generic;

    public class PurchaseRelinquishmentResult
    {
        public PurchaseRelinquishmentResult(IReadOnlyList<string> products, bool success, string localizedError)
        {
            Products = products;
            Success = success;
            LocalizedError = localizedError;
        }

        public IReadOnlyList<string> Products { get; }
        public bool Success { get; }
        public string LocalizedError { get; }
    }
}
