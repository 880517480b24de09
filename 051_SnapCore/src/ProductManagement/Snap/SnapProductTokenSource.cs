/*
 * Extends the token-based product source so that a token is claimed only when nothing else already
 * covers its feature. CanClaimToken rejects tokens with a blank feature, then tokens covered by a
 * monthly app store subscription, then tokens enabled by an enterprise product source, and claims
 * the rest. The helper and the app store are resolved lazily on first use. A power user setting
 * can change the claim refresh interval of the base class.
 */
using System.Threading.Tasks;
using Briteza.Device;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System.Collections.Generic;
using Snap.Core.EntityModel;
using Snap.Core.Utilities;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ProductManagement.Snap
{
    public class SnapProductTokenSource : ProductTokenSource
    {
        private SnapProductHelper _snapProductHelper;
        private SnapAppStore _snapAppStore;

        public SnapProductTokenSource(IProductTokenServer productTokenServer, IHardwareAccessoryService hardwareAccessoryService, string receiptPath, string deviceId, string applicationName, string deviceType, string deviceName)
            : base(CoreIoc.Provider.Resolve<ILogger<SnapProductTokenSource>>(), productTokenServer, hardwareAccessoryService, receiptPath, deviceId, applicationName, deviceType, deviceName)
        {
            // The interval changes only for power users; otherwise the base class value is kept.
            // 120000 ms is two minutes, and 8 * 60 * 60 * 1000 is 28,800,000 ms, which is eight
            // hours.
            if (CoreIoc.Provider.TryResolve<IGlobalSettings>(out var globalSettings) && globalSettings.PowerUser.IsEnabled)
            {
                __InternalRefreshProductClaimsInterval = globalSettings.PowerUser.UseShortTokenRefreshInterval ? 120000 : 8 * 60 * 60 * 1000;
            }
        }

        /// <summary>
        /// Resolved on first access and then reused, because the ?? assignment stores the result so
        /// later reads skip the container.
        /// </summary>
        private SnapProductHelper SnapProductHelper => _snapProductHelper ?? (_snapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>());
        private SnapAppStore SnapAppStore => _snapAppStore ?? (_snapAppStore = CoreIoc.Provider.Resolve<SnapAppStore>());

        public override IEnumerable<string> ProductIdentifiers => SnapProductHelper.GetBritezaProductIdentifiers();

        public override string ToString() => base.ToString();

        protected override async Task<bool> CanClaimToken(ProductToken token)
        {
            // A null token, or a feature that is null, empty or whitespace, is never claimable.
            if (string.IsNullOrWhiteSpace(token?.Feature))
            {
                return false;
            }

            if (await IsTokenSatisfiedBySubscription(token))
            {
                return false;
            }

            if (await IsTokenSatisfiedByEnterprise(token))
            {
                return false;
            }

            return true;
        }

        private Task<bool> IsTokenSatisfiedBySubscription(ProductToken token)
        {
            // When either iOS flag is set, subscriptions never count as coverage, and the token
            // may still be claimed.
            if (SnapProductHelper.IsIosDeviceApp || SnapProductHelper.IsIosEnterpriseApp)
            {
                return Task.FromResult(false);
            }

            var subscriptionType = SnapAppStoreProductType.Unknown;
            var snapProduct = SnapProductHelper.BritezaProductIdToSnapProduct(token.Feature);
            // The speaking product and the two speech products share one speech subscription, and
            // each other listed product has its own monthly type. Products with no case keep
            // Unknown and are reported as not covered.
            switch (snapProduct)
            {
                case SnapProduct.Speaking:
                case SnapProduct.Welderia:
                case SnapProduct.Nuance:
                    subscriptionType = SnapAppStoreProductType.SpeechSubscriptionMonthly;
                    break;

                case SnapProduct.PODD:
                    subscriptionType = SnapAppStoreProductType.PODDSubscriptionMonthly;
                    break;

                case SnapProduct.Metacom:
                    subscriptionType = SnapAppStoreProductType.MetacomSubscriptionMonthly;
                    break;

                case SnapProduct.Gateway:
                    subscriptionType = SnapAppStoreProductType.GatewaySubscriptionMonthly;
                    break;
            }
			
            if (subscriptionType == SnapAppStoreProductType.Unknown)
            {
                return Task.FromResult(false);
            }

            // The result is the app store's purchase check for that subscription type, returned
            // without awaiting it here.
            return SnapAppStore.IsProductPurchasedAsync(subscriptionType);
        }

        private static async Task<bool> IsTokenSatisfiedByEnterprise(ProductToken token)
        {
            // Only the iOS enterprise app consults enterprise licensing, and only when an
            // enterprise source is registered. The token is then covered exactly when that source
            // reports the feature as enabled.
            if (!SnapProductHelper.IsIosEnterpriseApp)
            {
                return false;
            }

            if (!CoreIoc.Provider.TryResolve(out SnapEnterpriseProductSource enterpriseProductSource))
            {
                return false;
            }

            var productInfo = await enterpriseProductSource.GetProductInfoAsync(token.Feature);
            return productInfo.Enabled;
        }
    }
}
