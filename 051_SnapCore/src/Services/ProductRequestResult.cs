/*
 * Outcome of a product request: the products found, a success flag and a localized error text,
 * stored as given with no check that they agree.
 */
namespace Snap.Core.Services
{
    using System.Collections.Generic;

    public class ProductRequestResult
    {
        public ProductRequestResult(IReadOnlyList<StoreProduct> products, bool success, string localizedError)
        {
            Products = products;
            Success = success;
            LocalizedError = localizedError;
        }

        public IReadOnlyList<StoreProduct> Products { get; }
        public bool Success { get; }
        public string LocalizedError { get; }
    }
}
