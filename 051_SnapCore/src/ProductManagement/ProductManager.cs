/*
 * Merges several product sources into one receipt that records, for each enabled product id, a
 * single winning source chosen by priority. RegisterProductSource subscribes to a source's enable
 * and disable events, and the handlers patch the receipt one product at a time. SynchronizeReceipt
 * instead rebuilds the receipt by polling every source. Whenever the receipt changes, the manager
 * raises its own ProductEnabled or ProductDisabled, so consumers see one merged stream of changes.
 * GetProductInfoAsync answers from the receipt alone, and Dispose unsubscribes from every
 * registered source.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Snap.Core.ProductManagement
{
    public class ProductManager : IDisposable, IProductSource
    {
        private readonly ILogger _logger;
        private readonly List<IProductSource> _productSources = new List<IProductSource>();
        /// <summary>
        /// Null until a product is first enabled. It is replaced with a new Receipt instead of
        /// being changed in place, and it is set back to null by PowerUserForceDeleteReceipt and by
        /// OnProductDisabled when no product remains.
        /// </summary>
        private Receipt _receipt;

        public ProductManager()
        {
            // Resolved from the service container, so CoreIoc.Provider must be set up before a
            // manager is created.
            _logger = CoreIoc.Provider.Resolve<ILogger<ProductManager>>();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event OnProductStateChanged ProductEnabled;

        public event OnProductStateChanged ProductDisabled;

        /// <summary>
        /// A plain settable property that nothing in this class fills, so it stays null unless a
        /// caller assigns it.
        /// </summary>
        public IEnumerable<string> ProductIdentifiers { get; set; }

        /// <summary>
        /// A product absent from the receipt is reported as disabled with source QuadaDor;
        /// otherwise it is reported as enabled with the source the receipt recorded.
        /// </summary>
        public Task<ProductInfo> GetProductInfoAsync(string productId)
        {
            var receiptProduct = _receipt?.FindProduct(productId);
            if (receiptProduct == null)
            return Task.FromResult(new ProductInfo(productId, false, ProductSource.QuadaDor));

            return Task.FromResult(new ProductInfo(productId, true, receiptProduct.Source));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Unsubscribing before the list is cleared means sources stop calling back into a
            // disposed manager.
            foreach (var productSource in _productSources)
            {
                productSource.ProductEnabled -= OnProductEnabled;
                productSource.ProductDisabled -= OnProductDisabled;
            }
            _productSources.Clear();
        }

        /// <summary>
        /// Later events from the source patch the receipt, but the source's current products are
        /// folded in only when synchronizeReceipt is true. In that case the rebuild starts without
        /// being awaited, and its errors are handed to FireAndForget with the logger.
        /// </summary>
        public void RegisterProductSource(IProductSource productSource, bool synchronizeReceipt = false)
        {
            _productSources.Add(productSource);
            productSource.ProductEnabled += OnProductEnabled;
            productSource.ProductDisabled += OnProductDisabled;
            if (synchronizeReceipt)
                SynchronizeReceipt().FireAndForget(_logger);
        }

        /// <summary>
        /// The handlers are removed before the source is dropped from the list. Products it had
        /// enabled stay in the receipt until a synchronize runs.
        /// </summary>
        public void UnRegisterProductSource(IProductSource productSource, bool synchronizeReceipt = false)
        {
            productSource.ProductEnabled -= OnProductEnabled;
            productSource.ProductDisabled -= OnProductDisabled;
            _productSources.Remove(productSource);
            if (synchronizeReceipt)
                SynchronizeReceipt().FireAndForget(_logger);
        }

        /// <summary>
        /// Drops the receipt without asking any source and reports each product it held as disabled
        /// with its recorded source. A product comes back only when a source enables it again or a
        /// synchronize rebuilds the receipt.
        /// </summary>
        public void PowerUserForceDeleteReceipt()
        {
            if (_receipt == null)
                return;

            // Copied to a list before _receipt is cleared, so the disabled notifications can still
            // be built from it.
            var receiptInfo = _receipt.Products.ToList();
            _receipt = null;

            // The delegate is read once, so every notification in the loop goes to the same set of
            // subscribers.
            var invokeDisabled = ProductDisabled;

            if (invokeDisabled == null)
                return;

            foreach (var receiptProduct in receiptInfo)
                invokeDisabled(new ProductInfo(receiptProduct.ProductId, false, receiptProduct.Source));
        }

        /// <summary>
        /// Builds a text report for each source: its type name, each product numbered from 0 with
        /// its enabled flag and source, and then the source's ToString output under "Additional
        /// Information" when that text is not blank. Products are queried one after another, each
        /// awaited in turn.
        /// </summary>
        public async Task<string> DumpProductSources()
        {
            var result = new StringBuilder();
            foreach (var productSource in _productSources)
            {
                result.AppendLine($"***** {productSource.GetType()} *****");
                result.AppendLine("Available Products:");
                var i = 0;
                foreach (var productId in productSource.ProductIdentifiers)
                {
                    var productInfo = await productSource.GetProductInfoAsync(productId);
                    if (productInfo != null)
                        result.AppendLine($"    {i}: Id={productInfo?.ProductId}, Enabled={productInfo.Enabled}, Product Source = {productInfo.Source}");
                    else
                        result.AppendLine($"    {i}: Id={productId} Product Information could not be retrieved.");
                    i++;
                }
                result.AppendLine("");
                var description = productSource.ToString();
                if (!string.IsNullOrWhiteSpace(description))
                {
                    result.AppendLine("Additional Information:");
                    result.AppendLine(description);
                    result.AppendLine("");
                }
            }
            return result.ToString();
        }

        public async Task SynchronizeReceipt()
        {
            _logger.LogTrace("SynchronizingReceipt");
            // Iterates a copy, so sources registered or removed during the awaits below do not
            // disturb the loop.
            var productSources = new List<IProductSource>(_productSources);

            var newProducts = new Dictionary<string, ReceiptProduct>();


            foreach (var productSource in productSources)
            {
                foreach (var productId in productSource.ProductIdentifiers)
                {
                    ProductInfo info;
                    try
                    {
                        info = await productSource.GetProductInfoAsync(productId);
                    }
                    catch (Exception e)
                    {
                        // A source that throws is skipped for that product only, and the rest of
                        // the pass goes on.
                        _logger.LogError(e, "Failed to retrieve product info for " + productId + ". Skipping");
                        continue;
                    }
                    if (!info.Enabled)
                        continue;

                    // When several sources enable the same id, the higher priority wins, and on a
                    // tie the first source polled is kept. Example: Locale (1) is seen first and
                    // AppStore (2) later; CompareTo gives 2 - 1 = 1 > 0, so AppStore replaces
                    // Locale.
                    var candidate = new ReceiptProduct(productId, info.Source);
                    if (!newProducts.TryGetValue(productId, out var existing))
                        newProducts.Add(productId, candidate);
                    else if (candidate.CompareTo(existing) > 0)
                        newProducts[productId] = candidate;
                }
            }

            var disabledProducts = new List<ReceiptProduct>();
            if (_receipt != null)
            {
                // disabled products
                foreach (var product in _receipt.Products)
                {
                    // Products in the old receipt that no source enables any more are collected
                    // for ProductDisabled.
                    newProducts.TryGetValue(product.ProductId, out var newProduct);

                    if (newProduct == null)
                        disabledProducts.Add(product);
                }
            }

            // newly enabled products
            var changedProducts = new List<ReceiptProduct>();
            foreach (var product in newProducts.Values)
            {
                var existing = _receipt?.FindProduct(product.ProductId);
                // CompareTo against a missing entry returns 1, so a newly enabled product counts
                // as changed. An existing product counts as changed only when the winning priority
                // differs, so a swap between sources of equal priority raises no event.
                if (product.CompareTo(existing) != 0)
                    changedProducts.Add(product);
            }

            if (disabledProducts.Count == 0 && changedProducts.Count == 0)
                return; // nothing changed

            // The new receipt is in place before any event is raised, and disabled events go out
            // before enabled ones.
            _receipt = new Receipt(newProducts);
            _receipt.LogReceipt(_logger);

            var invokeDisabled = ProductDisabled;
            if (invokeDisabled != null && disabledProducts.Count > 0)
            {
                foreach (var product in disabledProducts)
                    invokeDisabled(new ProductInfo(product.ProductId, false, product.Source));
            }

            var invokeEnabled = ProductEnabled;
            if (invokeEnabled != null && changedProducts.Count > 0)
            {
                foreach (var product in changedProducts)
                    invokeEnabled(new ProductInfo(product.ProductId, true, product.Source));
            }
        }

        /// <summary>
        /// Handles an enable from one source. The receipt changes only when the id is absent or the
        /// new source has strictly higher priority, so a source of lower or equal priority never
        /// displaces the recorded one. The source's own ProductInfo is forwarded unchanged.
        /// </summary>
        private void OnProductEnabled(ProductInfo productInfo)
        {
            var newReceiptProduct = new ReceiptProduct(productInfo.ProductId, productInfo.Source);
            var existingReceiptProduct = _receipt?.FindProduct(productInfo.ProductId);

            if (newReceiptProduct.CompareTo(existingReceiptProduct) <= 0)
                return;

            _logger.LogInformation($"ProductEnabled: {newReceiptProduct.ProductId} Source: {newReceiptProduct.Source}");

            // A new dictionary is built with the new entry first, and the other receipt entries
            // are copied around it. The old entry for this id is skipped so it cannot overwrite
            // the new one.
            var products = new Dictionary<string, ReceiptProduct> {{newReceiptProduct.ProductId, newReceiptProduct}};

            // We need to replace any reference to this product Id in the existing receipt.
            if (_receipt != null)
                foreach (var product in _receipt.Products)
                {
                    if (existingReceiptProduct == null || !product.ProductId.Equals(existingReceiptProduct.ProductId, StringComparison.Ordinal))
                        products[product.ProductId] = product;
                }

            _receipt = new Receipt(products);
            _receipt.LogReceipt(_logger);
            // forward the notification
            ProductEnabled?.Invoke(productInfo);
        }

        /// <summary>
        /// Handles a disable by removing the id and asking every registered source again for a
        /// replacement, keeping the highest-priority one that is still enabled. When a replacement
        /// is found, an enable carrying its source is raised instead of forwarding the disable.
        /// </summary>
        private async void OnProductDisabled(ProductInfo productInfo)
        {
            // Is the product even in our receipt?
            var productToRemove = _receipt?.FindProduct(productInfo.ProductId);
            // An id the receipt does not hold changes nothing and is not forwarded. A disable from
            // a source that did not win still runs the re-query below.
            if (productToRemove == null) // If not, there's nothing to do
                return;

            _logger.LogInformation($"ProductDisabled: {productToRemove.ProductId} Source: {productToRemove.Source}");

            // Find any replacement 
            ReceiptProduct candidateForReplacement = null;
            foreach (var productSource in _productSources)
            {
                var info = await productSource.GetProductInfoAsync(productInfo.ProductId);
                if (!info.Enabled)
                    continue;

                var candidate = new ReceiptProduct(info.ProductId, info.Source);
                if (candidateForReplacement == null)
                    candidateForReplacement = candidate;
                else if (candidate.CompareTo(candidateForReplacement) > 0)
                    candidateForReplacement = candidate;
            }

            // Swap products in the receipt and eliminate the disabled product.
            var products = new Dictionary<string, ReceiptProduct>();
            if (_receipt != null)
                foreach (var product in _receipt.Products)
                {
                    // Compared ordinally, matching the case-sensitive keys of the receipt
                    // dictionary.
                    if (!product.ProductId.Equals(productToRemove.ProductId, StringComparison.Ordinal))
                        products[product.ProductId] = product;
                }

            if (candidateForReplacement != null)
                products[candidateForReplacement.ProductId] = candidateForReplacement;

            // Cleared first, so an empty result leaves _receipt null instead of an empty Receipt.
            _receipt = null;
            if (products.Count > 0)
            {
                _receipt = new Receipt(products);
                _receipt.LogReceipt(_logger);
            }

            else
                _logger.LogInformation("No products enabled.");

            // forward the notification
            if (candidateForReplacement != null)
                ProductEnabled?.Invoke(new ProductInfo(candidateForReplacement.ProductId, true, candidateForReplacement.Source));
            else
                ProductDisabled?.Invoke(productInfo);
        }

        /// <summary>
        /// Read-only view over a dictionary holding one entry per product id. It keeps the
        /// dictionary it is given, so each caller builds a new one for each receipt.
        /// </summary>
        private class Receipt
        {
            private readonly Dictionary<string, ReceiptProduct> _productDictionary;

            public Receipt(Dictionary<string, ReceiptProduct> products)
            {
                _productDictionary = products;
            }

            public IEnumerable<ReceiptProduct> Products => _productDictionary.Values;

            public ReceiptProduct FindProduct(string productId)
            {
                // A missing id yields null, which callers treat as not enabled.
                _productDictionary.TryGetValue(productId, out var rp);
                return rp;
            }

            public void LogReceipt(ILogger log)
            {
                if (_productDictionary == null || _productDictionary.Count == 0)
                {
                    log.LogInformation("No enabled products.");
                    return;
                }

                log.LogInformation("Enabled products: ");
                foreach (var receiptProduct in Products)
                    log.LogInformation($"Product: {receiptProduct.ProductId} Source: {receiptProduct.Source}");
            }
        }

        /// <summary>
        /// Pairs a product id with the source that enabled it. Ordering compares source priority
        /// only and ignores the id.
        /// </summary>
        private class ReceiptProduct : IComparable<ReceiptProduct>
        {
            public ReceiptProduct(string productId, ProductSource source)
            {
                ProductId = productId;
                Source = source;
            }

            public string ProductId { get; }

            public ProductSource Source { get; }

            public int CompareTo(ReceiptProduct other)
            {
                // Null ranks below every product, so a product with no receipt entry always
                // compares as higher.
                if (other == null)
                    return 1;

                // The result is the difference of the two priorities; for example, BritezaDevice
                // (3) against Locale (1) gives 2. Callers test only its sign or whether it is
                // zero.
                return GetSourcePriority(Source) - GetSourcePriority(other.Source);
            }

            private static int GetSourcePriority(ProductSource source)
            {
                switch (source)
                {
                    case ProductSource.QuadaDor:
                        return 0;
                    case ProductSource.Locale:
                        return 1;
                    case ProductSource.AppStore:
                        return 2;
                    case ProductSource.BritezaDevice:
                        return 3;
                    // Any other source value ranks with QuadaDor at 0.
                    default:
                        return 0;
                }
            }
        }
    }
}
