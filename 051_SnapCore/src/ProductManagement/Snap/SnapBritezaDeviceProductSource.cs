/*
 * Reports, for each product id the helper supplies, whether the device's hardware licence enables
 * it. An id that maps to an unknown product is reported disabled, the speaking product follows a
 * hardware info check, and every other product is enabled only when its licence flag is present in
 * the device's licensed options. Those options are fetched from the licensing client on first need
 * and cached for the life of the object. The same cache feeds the list of included page sets and
 * ToString.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.HardwareInfo;
using Briteza.Device;

namespace Snap.Core.ProductManagement.Snap
{
    public class SnapBritezaDeviceProductSource : IProductSource
    {
        private readonly IHardwareLicensingServiceClient _hardwareLicensingServiceClient;
        private readonly SnapProductHelper _SnapProductHelper;
        private SnapHardwareLicensedOptions? _cachedLicensedOptions;

        public SnapBritezaDeviceProductSource()
        {
            _SnapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>();
            // TryResolve leaves the client null when none is registered. The options fetch then
            // treats the device as licensed for nothing, so every flag-based product reports
            // disabled and no page sets are included.
            CoreIoc.Provider.TryResolve(out _hardwareLicensingServiceClient);
        }

        #region IProductSource implementation

        /// <summary>
        /// Subscriptions are discarded, so this source never raises enable or disable
        /// notifications. Callers learn state only by asking GetProductInfoAsync.
        /// </summary>
        public event OnProductStateChanged ProductDisabled
        {
            add { }
            remove { }
        }

        public event OnProductStateChanged ProductEnabled
        {
            add { }
            remove { }
        }

        public IEnumerable<string> ProductIdentifiers
        {
            get
            {
                // The iterator is lazy, so the helper is queried again each time the sequence is
                // enumerated.
                foreach (var productId in _SnapProductHelper.GetBritezaProductIdentifiers())
                {
                    yield return productId;
                }
            }
        }

        public async Task<ProductInfo> GetProductInfoAsync(string productId)
        {
            var snapProduct = _SnapProductHelper.BritezaProductIdToSnapProduct(productId);
            if (snapProduct == SnapProduct.Unknown)
            {
                return new ProductInfo(productId, false, ProductSource.BritezaDevice);
            }

            // Speaking is never enabled by the hardware licensing API because it's done by other means
            // However because the product is supported by all tobii devices, just report it as enabled
            if (snapProduct == SnapProduct.Speaking)
            {
                // For this product, enabled state comes from the hardware info check alone, and
                // the licence options are not fetched.
                var isEnabled = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo().IsTobiiPeltemexHardware();
                return new ProductInfo(productId, isEnabled, ProductSource.BritezaDevice);
            }

            // A product outside the mapping makes ProductToLicensedOptions throw. Because this
            // method is async, that exception comes back through the returned task rather than at
            // the call.
            var requestedLicensedOptions = ProductToLicensedOptions(snapProduct);
            var deviceLicensedOptions = await GetHardwareLicensedOptionsAsync();

            // HasFlag is true only when every bit of the requested flag is also set in the device
            // options. For example, if the device holds flags A and B, a request for A passes and
            // a request for C fails.
            if (deviceLicensedOptions.HasFlag(requestedLicensedOptions))
            {
                return new ProductInfo(productId, true, ProductSource.BritezaDevice);
            }

            return new ProductInfo(productId, false, ProductSource.BritezaDevice);
        }

        #endregion IProductSource implementation

        public override string ToString()
        {
            // Returns null until the first options fetch has filled the cache; after that it
            // returns the flag set's text.
            return _cachedLicensedOptions?.ToString();
        }

        public async Task<List<string>> GetIncludedPageSets()
        {
            var includedPageSets = new List<string>();
            // Only the two page-set flags are checked, in a fixed order, so the list holds zero,
            // one or two product ids.
            var deviceLicensedOptions = await GetHardwareLicensedOptionsAsync();

            if (deviceLicensedOptions.HasFlag(SnapHardwareLicensedOptions.PODD))
            {
                includedPageSets.Add(_SnapProductHelper.SnapProductToBritezaProductId(SnapProduct.PODD));
            }

            if (deviceLicensedOptions.HasFlag(SnapHardwareLicensedOptions.Gateway))
            {
                includedPageSets.Add(_SnapProductHelper.SnapProductToBritezaProductId(SnapProduct.Gateway));
            }

            return includedPageSets;
        }

        private async Task<SnapHardwareLicensedOptions> GetHardwareLicensedOptionsAsync()
        {
            // Once a value is cached, later calls skip the client, so licence changes on the
            // device are not picked up by this instance.
            if (!_cachedLicensedOptions.HasValue)
            {
                var deviceOptions = _hardwareLicensingServiceClient != null
                    ? await _hardwareLicensingServiceClient.GetLicensedOptionsAsync()
                    : SnapHardwareLicensedOptions.None;

                _cachedLicensedOptions = deviceOptions;
            }

            return _cachedLicensedOptions.Value;
        }

        private static SnapHardwareLicensedOptions ProductToLicensedOptions(SnapProduct product)
        {
            switch (product)
            {
                case SnapProduct.Metacom:
                    return SnapHardwareLicensedOptions.Metacom;
                case SnapProduct.Gateway:
                    return SnapHardwareLicensedOptions.Gateway;
                case SnapProduct.PODD:
                    return SnapHardwareLicensedOptions.PODD;
                case SnapProduct.Widgit:
                    return SnapHardwareLicensedOptions.Widgit;
                case SnapProduct.Welderia:
                    return SnapHardwareLicensedOptions.Welderia;
                case SnapProduct.Nuance:
                    return SnapHardwareLicensedOptions.Nuance;
                case SnapProduct.TheVoiceKeeper:
                    return SnapHardwareLicensedOptions.TheVoiceKeeper;
                default:
                    {
                        var err = $"Attempted to get licensing options for a product ({product}) that is not supported by {nameof(IHardwareLicensingServiceClient)}.";
                        throw new System.ArgumentOutOfRangeException(err);
                    }
            }
        }
    }
}
