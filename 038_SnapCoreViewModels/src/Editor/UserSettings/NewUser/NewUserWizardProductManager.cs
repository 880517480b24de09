/*
 * Merges two sources of product state into one answer and one change signal: a product counts as
 * enabled if the product manager enables it or if any login-helper token's Feature maps to it. The
 * constructor subscribes to the manager's enabled and disabled events and to the helper's Tokens
 * property. Each notification is forwarded as a bare ProductStateChanged, so listeners must query
 * again. Dispose undoes all three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    /// Wrapper class around <see cref="ISnapProductManager"/> and <see cref="NewUserWizardQuadaDorLoginHelper"/>
    /// in order to both merge and observe the two sources of product information.
    /// </summary>
    public class NewUserWizardProductManager : IDisposable
    {
        private readonly NewUserWizardQuadaDorLoginHelper _loginHelper;
        private readonly ISnapProductManager _productManager;
        private readonly SnapProductHelper _SnapProductHelper;
        /// <summary>
        /// Kept only so Dispose can end the Tokens subscription; it is nulled there, so a second
        /// Dispose skips it.
        /// </summary>
        private IDisposable _tokensSubscription;

        /// <summary>
        /// Raised with EventArgs.Empty for a change from either source; it carries neither the
        /// product nor its new state.
        /// </summary>
        public event EventHandler ProductStateChanged;

        public NewUserWizardProductManager(NewUserWizardQuadaDorLoginHelper loginHelper)
        {
            _loginHelper = loginHelper;
            _productManager = Ioc.CoreIoc.Provider.Resolve<ISnapProductManager>();
            _SnapProductHelper = Ioc.CoreIoc.Provider.Resolve<SnapProductHelper>();

            // _productManager doesn't provide a generic listener for product state changes, so
            // register for each event.
            _productManager.SnapProductEnabled += OnSnapProductEnabled;
            _productManager.SnapProductDisabled += OnSnapProductDisabled;

            _tokensSubscription = _loginHelper.SafeWeakSubscribe<IReadOnlyList<ProductToken>>(
                nameof(NewUserWizardQuadaDorLoginHelper.Tokens), OnMyTdTokensChanged);
        }

        public void Dispose()
        {
            _tokensSubscription?.Dispose();
            _tokensSubscription = null;

            _productManager.SnapProductEnabled -= OnSnapProductEnabled;
            _productManager.SnapProductDisabled -= OnSnapProductDisabled;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The manager is asked first. Tokens are fetched only when the manager reports the product
        /// as not enabled, and the fetch is passed CancellationToken.None, so it cannot be
        /// cancelled.
        /// </summary>
        public async Task<bool> IsEnabledAsync(SnapProduct product)
        {
            bool licensed = await _productManager.IsProductEnabledAsync(product);

            if (licensed)
            {
                return licensed;
            }

            IReadOnlyList<ProductToken> tokens = await _loginHelper.GetAccountTokensAsync(CancellationToken.None);
            // A null token list counts as not enabled rather than throwing.
            return tokens != null && tokens.Any(token => _SnapProductHelper.BritezaProductIdToSnapProduct(token.Feature) == product);
        }

        public bool IsEnabled(SnapProduct product)
        {
            // Unlike IsEnabledAsync, this reads the helper's current Tokens property instead of
            // fetching, so it can report false until tokens have arrived. Because && binds tighter
            // than ||, a null list falls through to false.
            return _productManager.IsProductEnabled(product) ||
                   _loginHelper.Tokens != null && _loginHelper.Tokens.Any(token => _SnapProductHelper.BritezaProductIdToSnapProduct(token.Feature) == product);
        }

        /// <summary>
        /// Null metadata or a None product leaves that side satisfied, so null metadata returns
        /// true. With Required None and Recommended not enabled, the result is false.
        /// </summary>
        public bool IsPageSetLicensed(BundledPageSetMetadata metadata)
        {
            SnapProduct requiredProduct = metadata?.RequiredProduct ?? SnapProduct.None;
            SnapProduct recommendedProduct = metadata?.RecommendedProduct ?? SnapProduct.None;

            return (requiredProduct == SnapProduct.None || IsEnabled(requiredProduct))
                && (recommendedProduct == SnapProduct.None || IsEnabled(recommendedProduct));
        }

        private void OnSnapProductEnabled(SnapProductInfo productInfo)
        {
            ProductStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSnapProductDisabled(SnapProductInfo productInfo)
        {
            ProductStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The args are not inspected; the change is forwarded exactly like the manager events.
        /// </summary>
        private void OnMyTdTokensChanged(object sender, PropertyChangedEventArgs args)
        {
            ProductStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
