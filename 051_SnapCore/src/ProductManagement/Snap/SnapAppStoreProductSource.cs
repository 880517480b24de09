/*
 * Reports whether identified products are enabled, based on purchases in a SnapAppStore resolved
 * from the dependency container. GetProductInfoAsync maps an identifier to a product, expands it
 * into the store items that can unlock it and asks the store about each in turn. In the other
 * direction, a completed store transaction is expanded into the products it unlocks, and
 * ProductEnabled is raised once for each of them. ProductDisabled accepts no handlers, so this
 * source only ever reports enabling. The completion handler stays attached from construction until
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Snap.Core.Ioc;

namespace Snap.Core.ProductManagement.Snap
{
    /// <summary>
    /// The product source for the AppStore.
    /// This is used to change the availability of Briteza products depending on the state of the app store.
    /// </summary>
    public class SnapAppStoreProductSource : IProductSource, IDisposable
    {
        /// <summary>
        /// Converts between product identifiers and the product enum in both directions, and
        /// supplies the identifier list.
        /// </summary>
        private readonly SnapProductHelper _SnapProductHelper;
        private readonly SnapAppStore _store;

        /// <summary>
        /// Initializes an instance of <see cref="SnapAppStoreProductSource"/> class.
        /// </summary>
        public SnapAppStoreProductSource()
        {
            _SnapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>();
            _store = CoreIoc.Provider.Resolve<SnapAppStore>();
            // Only completions are observed; failed and in-progress transactions raise nothing
            // from this source.
            _store.TransactionCompleted += OnSnapAppStoreTransactionCompleted;
        }

        /// <inheritdoc/>
        public event OnProductStateChanged? ProductEnabled;

        /// <inheritdoc/>
        public event OnProductStateChanged? ProductDisabled
        {
            // Handlers are discarded, so subscribers to ProductDisabled are never called.
            add { }
            remove { }
        }

        /// <inheritdoc/>
        public IEnumerable<string> ProductIdentifiers => _SnapProductHelper.GetBritezaProductIdentifiers();

        /// <summary>
        /// Disposes this source
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        public async Task<ProductInfo> GetProductInfoAsync(string productId)
        {
            // The sequence is lazy, so the helper lookup runs when the loop starts. For Speaking,
            // SpeakingPerpetual is checked first and SpeechSubscriptionMonthly only if it is not
            // purchased. The first purchased item returns enabled at once. An identifier with no
            // mapped items yields nothing and is reported disabled without any store call.
            var associatedSnapAppStore = GetAssociatedSnapAppStoreProducts(productId);
            foreach (var product in associatedSnapAppStore)
            {
                // Errors from the store are not caught and reach the caller.
                var isAvailable = await _store.IsProductPurchasedAsync(product);
                if (isAvailable)
                {
                    return new ProductInfo(productId, true, ProductSource.AppStore);
                }
            }

            return new ProductInfo(productId, false, ProductSource.AppStore);
        }

        /// <summary>
        /// Get the <see cref="SnapProduct"/> that the <see cref="SnapAppStoreProductType"/> is associated with
        /// </summary>
        /// <param name="snapAppStoreProductType">The <see cref="SnapAppStoreProductType"/></param>
        /// <returns>An <see cref="IEnumerable{SnapProduct}"/>, may be empty</returns>
        public static IEnumerable<SnapProduct> GetAssoicatedSnapProducts(SnapAppStoreProductType snapAppStoreProductType)
        {
            // There is no default case, so any unlisted type, Unknown included, yields an empty
            // sequence and raises no event. Entries here should stay in step with
            // GetAssociatedSnapAppStoreProducts.
            switch (snapAppStoreProductType)
            {
                case SnapAppStoreProductType.SpeakingPerpetual:
                    yield return SnapProduct.Speaking;
                    break;
                case SnapAppStoreProductType.MetacomPerpetual:
                    yield return SnapProduct.Metacom;
                    break;
                case SnapAppStoreProductType.WelderiaPerpetual:
                    yield return SnapProduct.Welderia;
                    break;
                case SnapAppStoreProductType.NuancePerpetual:
                    yield return SnapProduct.Nuance;
                    break;
                case SnapAppStoreProductType.PODDPerpetual:
                    yield return SnapProduct.PODD;
                    break;
                case SnapAppStoreProductType.GatewayPerpetual:
                    yield return SnapProduct.Gateway;
                    break;
                case SnapAppStoreProductType.WidgitPerpetual:
                    yield return SnapProduct.Widgit;
                    break;
                case SnapAppStoreProductType.TheVoiceKeeperPerpetual:
                    yield return SnapProduct.TheVoiceKeeper;
                    break;
                // One speech subscription unlocks two products. A single purchase event therefore
                // raises ProductEnabled twice, once for Speaking and once for Welderia.
                case SnapAppStoreProductType.SpeechSubscriptionMonthly:
                    yield return SnapProduct.Speaking;
                    yield return SnapProduct.Welderia;
                    break;
                case SnapAppStoreProductType.PODDSubscriptionMonthly:
                    yield return SnapProduct.PODD;
                    break;
                case SnapAppStoreProductType.GatewaySubscriptionMonthly:
                    yield return SnapProduct.Gateway;
                    break;
                case SnapAppStoreProductType.MetacomSubscriptionMonthly:
                    yield return SnapProduct.Metacom;
                    break;
            }
        }

        /// <inheritdoc/>
        public override string? ToString() => _store?.ToString();

        /// <summary>
        /// The isRestore flag is ignored, so a restored purchase enables its products just as a new
        /// one does.
        /// </summary>
        private void OnSnapAppStoreTransactionCompleted(SnapAppStoreProductType snapAppStoreProduct, bool isRestore)
        {
            // Don't fire event for null products
            if (snapAppStoreProduct == SnapAppStoreProductType.Unknown)
            {
                return;
            }

            var associatedSnapProducts = GetAssoicatedSnapProducts(snapAppStoreProduct);
            foreach (SnapProduct snapProduct in associatedSnapProducts)
            {
                // Each product is turned back into its identifier so the event carries the same
                // ids that ProductIdentifiers lists.
                var productIdentifier = _SnapProductHelper.SnapProductToBritezaProductId(snapProduct);
                ProductEnabled?.Invoke(new ProductInfo(productIdentifier, true, ProductSource.AppStore));
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the handler from the store; with disposing false nothing happens.
                _store.TransactionCompleted -= OnSnapAppStoreTransactionCompleted;
            }
        }

        /// <summary>
        /// Inverse of GetAssoicatedSnapProducts: it lists every store item that can unlock the
        /// product, with the perpetual item placed ahead of the subscription. Identifiers that map
        /// to no listed product yield an empty sequence.
        /// </summary>
        private IEnumerable<SnapAppStoreProductType> GetAssociatedSnapAppStoreProducts(string productId)
        {
            var snapProduct = _SnapProductHelper.BritezaProductIdToSnapProduct(productId);
            switch (snapProduct)
            {
                case SnapProduct.Speaking:
                    yield return SnapAppStoreProductType.SpeakingPerpetual;
                    yield return SnapAppStoreProductType.SpeechSubscriptionMonthly;
                    break;
                case SnapProduct.Welderia:
                    yield return SnapAppStoreProductType.WelderiaPerpetual;
                    yield return SnapAppStoreProductType.SpeechSubscriptionMonthly;
                    break;
                // This product has no subscription item, so only the perpetual purchase can enable
                // it.
                case SnapProduct.Nuance:
                    yield return SnapAppStoreProductType.NuancePerpetual;
                    break;
                case SnapProduct.Metacom:
                    yield return SnapAppStoreProductType.MetacomPerpetual;
                    yield return SnapAppStoreProductType.MetacomSubscriptionMonthly;
                    break;
                case SnapProduct.PODD:
                    yield return SnapAppStoreProductType.PODDPerpetual;
                    yield return SnapAppStoreProductType.PODDSubscriptionMonthly;
                    break;
                case SnapProduct.Gateway:
                    yield return SnapAppStoreProductType.GatewayPerpetual;
                    yield return SnapAppStoreProductType.GatewaySubscriptionMonthly;
                    break;
                case SnapProduct.Widgit:
                    yield return SnapAppStoreProductType.WidgitPerpetual;
                    break;
                case SnapProduct.TheVoiceKeeper:
                    yield return SnapAppStoreProductType.TheVoiceKeeperPerpetual;
                    break;
            }
        }
    }
}
