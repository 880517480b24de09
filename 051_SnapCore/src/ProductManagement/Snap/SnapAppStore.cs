/*
 * Wraps a store service resolved from the dependency container and translates between the enum of
 * sellable items and the store's string product ids, using a delegate passed to the constructor
 * for the enum-to-id direction. Purchase checks, product queries and purchases pass through to the
 * store. The store's transaction and restore events come back through private proxies, which map
 * ids back to enum values before raising this class's own events. The proxies stay attached from
 * construction until Dispose, and a completed restore sets IsRestored until a successful
 * relinquish clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.ProductManagement.Snap
{
    public class SnapAppStore : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and never changed afterwards; both the purchase scan and
        /// the reverse id lookup walk this list.
        /// </summary>
        private readonly List<SnapAppStoreProductType> _availableProducts;
        private readonly Func<SnapAppStoreProductType, string> _getStoreProductId;
        private readonly IAppStore _store;

        public SnapAppStore(Func<SnapAppStoreProductType, string> getStoreProductId)
        {
            _getStoreProductId = getStoreProductId;
            // Every enum member except Unknown and those the delegate gives no id for (null)
            // counts as a sellable item. A new member is therefore queried and matched
            // automatically, and the delegate must return an id for it or null.
            _availableProducts = new List<SnapAppStoreProductType>((SnapAppStoreProductType[])Enum.GetValues(typeof(SnapAppStoreProductType)));
            _availableProducts.Remove(SnapAppStoreProductType.Unknown);
            _availableProducts.RemoveAll(p => getStoreProductId(p) == null);
            // The store is resolved only after the product list is filled, so any event a proxy
            // handles can already be matched against the full list.
            _store = CoreIoc.Provider.Resolve<IAppStore>();
            // These five handlers stay attached until Dispose detaches them.
            _store.TransactionCompleted += OnTransactionCompletedProxy;
            _store.TransactionFailed += OnTransactionFailedProxy;
            _store.TransactionInProgress += OnTransactionInProgressProxy;
            _store.RestoreCompleted += OnRestoreCompletedProxy;
            _store.RestoreFailed += OnRestoreFailedProxy;
        }

        public event OnSnapAppStoreTransactionEvent TransactionCompleted;
        public event OnSnapAppStoreTransactionFailed TransactionFailed;
        public event OnSnapAppStoreTransactionEvent TransactionInProgress;
        public event OnRestoreCompleted? RestoreCompleted;
        public event OnRestoreFailed? RestoreFailed;

        public bool CanShowStore => _store.CanShowStore;

        /// <summary>
        /// GetActivationKeyAsync and RelinquishPurchasesAsync throw InvalidOperationException
        /// unless this is true.
        /// </summary>
        public bool IsActivationKeyStore => _store is IActivationKeyAppStore;

        /// <summary>
        /// True once the store has reported a completed restore, until the purchases are
        /// relinquished.
        /// </summary>
        public bool IsRestored { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Queries the store once per available product, one after another, so the result keeps
        /// enum order; with nothing purchased it returns an empty list.
        /// </summary>
        public async Task<List<SnapAppStoreProductType>> GetPurchasedProductsAsync()
        {
            var purchases = new List<SnapAppStoreProductType>();
            foreach (var appStoreProduct in _availableProducts)
            {
                var isPurchased = await IsProductPurchasedAsync(appStoreProduct);
                if (isPurchased)
                {
                    purchases.Add(appStoreProduct);
                }
            }
            return purchases;
        }

        /// <summary>
        /// The product is not checked against the available list; its id comes straight from the
        /// delegate.
        /// </summary>
        public Task<bool> IsProductPurchasedAsync(SnapAppStoreProductType product)
        {
            return _store.IsProductPurchasedAsync(_getStoreProductId(product));
        }

        /// <summary>
        /// Ids are sent in input order, and each returned item's identifier is mapped back through
        /// GetSnapAppStoreProductType, so an item whose id matches no available product comes back
        /// typed as Unknown.
        /// </summary>
        public async Task<SnapAppStoreProductRequestResult> RequestProducts(IEnumerable<SnapAppStoreProductType> appStoreProducts)
        {
            var productIds = new List<string>();
            foreach (var p in appStoreProducts)
            {
                productIds.Add(_getStoreProductId(p));
            }

            var productRequestResult = await _store.RequestProductsAsync(productIds);
            // Stays null when the store returns no product list, so callers can tell a missing
            // list from an empty one.
            List<SnapAppStoreProduct>? products = null;
            if (productRequestResult.Products != null)
            {
                products = new List<SnapAppStoreProduct>();
                foreach (var product in productRequestResult.Products)
                {
                    products.Add(new SnapAppStoreProduct(
                        GetSnapAppStoreProductType(product.Identifier),
                        product.IsValid,
                        product.Identifier,
                        product.Name,
                        product.Description,
                        product.Price,
                        product.Locale,
                        product.SubscriptionGroupIdentifier,
                        product.SubscriptionPeriod,
                        product.IntroductoryPrice,
                        product.IsEligibleForIntroOffer));
                }
            }

            // Success and the localized error are passed through from the store unchanged, whether
            // or not products came back.
            return new SnapAppStoreProductRequestResult(products, productRequestResult.Success, productRequestResult.LocalizedError);
        }

        /// <summary>
        /// Asks the store for the subscription item that sells the given Snap product. The result
        /// names that product only when the store answers with exactly that item, else Unknown.
        /// </summary>
        public async Task<SnapProductRequestResult> GetSnapProductAsync(SnapProduct snapProduct)
        {
            // Throws ArgumentOutOfRangeException before any store call when the product has no
            // subscription item.
            var appStoreProduct = GetSubscriptionProductType(snapProduct);
            var result = await RequestProducts(new[] { appStoreProduct });
            // For the Speech product the request is for SpeechSubscriptionMonthly; a single
            // returned item of that type gives Speech, while zero items, two items or a different
            // id give Unknown.
            var answeredProduct = result.Products != null && result.Products.Count == 1 && result.Products[0].SnapAppStoreProductType == appStoreProduct
                ? snapProduct
                : SnapProduct.Unknown;

            return new SnapProductRequestResult(answeredProduct, appStoreProduct, result.Products, result.Success, result.LocalizedError);
        }

        /// <summary>
        /// Returns no outcome; success or failure arrives later through the TransactionCompleted,
        /// TransactionFailed or TransactionInProgress events.
        /// </summary>
        public Task PurchaseProductAsync(SnapAppStoreProductType appStoreProduct)
        {
            var productId = _getStoreProductId(appStoreProduct);
            return _store.PurchaseProductAsync(productId);
        }

        /// <summary>
        /// The outcome arrives through RestoreCompleted or RestoreFailed; only a completed restore
        /// sets IsRestored.
        /// </summary>
        public Task RestorePurchasesAsync()
        {
            return _store.RestorePurchasesAsync();
        }

        public Task<string> GetActivationKeyAsync()
        {
            if (!(_store is IActivationKeyAppStore activationKeyAppStore))
            {
                throw new InvalidOperationException("This store is not of type IActivationKeyAppStore");
            }

            return activationKeyAppStore.GetActivationKeyAsync();
        }

        public override string? ToString() => _store?.ToString();

        public async Task<PurchaseRelinquishmentResult> RelinquishPurchasesAsync()
        {
            if (!(_store is IActivationKeyAppStore activationKeyAppStore))
            {
                throw new InvalidOperationException("Purchases can not be relinquished unless the store implements IActivationKeyAppStore");
            }

            var result = await activationKeyAppStore.RelinquishPurchasesAsync();
            // A failed relinquish leaves IsRestored as it was.
            if (result.Success)
            {
                IsRestored = false;
            }

            return result;
        }

        private void OnTransactionCompletedProxy(string productId, bool isRestore)
        {
            // Ids the store reports that match no available product also map to Unknown and are
            // dropped here.
            var product = GetSnapAppStoreProductType(productId);
            // Don't fire event for null products
            if (product == SnapAppStoreProductType.Unknown)
            {
                return;
            }

            TransactionCompleted?.Invoke(product, isRestore);
        }

        private void OnTransactionFailedProxy(string productId, bool isRestore, bool errorHandled, string localizedError)
        {
            var product = GetSnapAppStoreProductType(productId);
            // Don't fire event for null products
            if (product == SnapAppStoreProductType.Unknown)
            {
                return;
            }

            TransactionFailed?.Invoke(product, isRestore, errorHandled, localizedError);
        }

        private void OnTransactionInProgressProxy(string productId, bool isRestore)
        {
            var product = GetSnapAppStoreProductType(productId);
            // Don't fire event for null products
            if (product == SnapAppStoreProductType.Unknown)
            {
                return;
            }

            TransactionInProgress?.Invoke(product, isRestore);
        }

        private void OnRestoreCompletedProxy()
        {
            // Set before the event is raised, so handlers already read IsRestored as true.
            IsRestored = true;
            RestoreCompleted?.Invoke();
        }

        private void OnRestoreFailedProxy(string localizedError, bool errorHandled)
        {
            // IsRestored is not changed on failure, so an earlier successful restore still counts.
            RestoreFailed?.Invoke(localizedError, errorHandled);
        }

        /// <summary>
        /// Linear scan that calls the delegate for every product on each lookup and compares
        /// ordinally, so case matters; if two products share an id, the first in enum order wins,
        /// and an id matching none gives Unknown.
        /// </summary>
        private SnapAppStoreProductType GetSnapAppStoreProductType(string productId)
        {
            foreach (var p in _availableProducts)
            {
                if (string.Equals(_getStoreProductId(p), productId, StringComparison.Ordinal))
                {
                    return p;
                }
            }

            return SnapAppStoreProductType.Unknown;
        }

        /// <summary>
        /// The subscription item that sells each product on the store page. Other products have
        /// none.
        /// </summary>
        private static SnapAppStoreProductType GetSubscriptionProductType(SnapProduct snapProduct)
        {
            switch (snapProduct)
            {
                case SnapProduct.Speech:
                    return SnapAppStoreProductType.SpeechSubscriptionMonthly;
                case SnapProduct.PODD:
                    return SnapAppStoreProductType.PODDSubscriptionMonthly;
                case SnapProduct.Gateway:
                    return SnapAppStoreProductType.GatewaySubscriptionMonthly;
                default:
                    // Every product not listed above, including Unknown, ends up here.
                    throw new ArgumentOutOfRangeException(nameof(snapProduct));
            }
        }

        /// <summary>
        /// Only detaches the proxies; with disposing false nothing happens.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _store.TransactionCompleted -= OnTransactionCompletedProxy;
                _store.TransactionFailed -= OnTransactionFailedProxy;
                _store.TransactionInProgress -= OnTransactionInProgressProxy;
                _store.RestoreCompleted -= OnRestoreCompletedProxy;
                _store.RestoreFailed -= OnRestoreFailedProxy;
            }
        }
    }
}
