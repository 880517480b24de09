/*
 * Keeps an enabled flag per SnapProduct by wrapping a ProductManager and registering the injected
 * product sources with it. It translates the manager's id-based enable and disable events into
 * that state and re-raises them as SnapProduct events. It also follows the user service's current
 * user: it removes the previous user's product source and registers the new one after refreshing
 * its claims. The receipt is synchronized at start and on each user change. User switches, receipt
 * syncs and the async enabled check are all routed through one single-slot semaphore, and they
 * share a cancellation source that Dispose cancels.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Services;
using System.Linq;
using System.Collections.Generic;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;

namespace Snap.Core.ProductManagement.Snap
{
    public class SnapProductManager : ISnapProductManager, IDisposable
    {
        private readonly ILogger _logger;
        private readonly SemaphoreSlim _asyncLock;
        private readonly CancellationTokenSource _asyncLockCts;

        private readonly ProductManager _productManager;
        private readonly IReadOnlyList<IProductSource> _sources;
        private readonly SnapProductHelper _snapProductHelper;
        /// <summary>
        /// Filled only by the proxy handlers below. It starts empty, so every product reads as
        /// disabled until an enable event arrives.
        /// </summary>
        private readonly ProductState _snapProductState;

        private readonly IUserService _userService;
        private SnapSideloadMigrationProductSource _sideloadMigrationSource;

        private IUser _currentUser;
        private IDisposable _currentUserSubscription;

        public SnapProductManager(ILogger<SnapProductManager> logger, IEnumerable<IProductSource> productSources, IUserService userService, SnapProductHelper snapProductHelper)
        {
            _logger = logger;
            // The helper must be assigned before the ProductManager initializer runs, because that
            // initializer reads ProductIdentifiers and therefore the helper.
            _snapProductHelper = snapProductHelper;
            _snapProductState = new ProductState();

            _productManager = new ProductManager
            {
                ProductIdentifiers = ProductIdentifiers
            };

            _sources = productSources.ToList();
            _asyncLock = new SemaphoreSlim(1, 1);
            _asyncLockCts = new CancellationTokenSource();

            _userService = userService;
            _currentUserSubscription = _userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);

            // The handlers are attached before any source is registered, so any enable or disable
            // event raised during registration already updates the state.
            _productManager.ProductEnabled += ProductEnabledProxy;
            _productManager.ProductDisabled += ProductDisabledProxy;

            foreach (var productSource in _sources)
            {
                // A sideload migration source that reports no migration needed is skipped and
                // never registered. Otherwise it is remembered (the last such source, if there are
                // several), and its completion handler is attached before it is registered.
                if (productSource is SnapSideloadMigrationProductSource sideLoadProductSource)
                {
                    if (!sideLoadProductSource.SideloadPurchaseMigrationNeeded())
                    {
                        continue;
                    }

                    _sideloadMigrationSource = sideLoadProductSource;
                    sideLoadProductSource.MigrationCompleted += OnSideloadMigrationCompleted;
                }

                _productManager.RegisterProductSource(productSource);
            }

            // The start-up user is set with synchronizeReceipt false. The separate operation
            // queued next performs the start-up receipt synchronization.
            if (_userService.CurrentUser != null)
            {
                _asyncLock.DoLockedOperation(ct => SetCurrentUserLockedAsync(_userService.CurrentUser, false), _asyncLockCts.Token)
                    .FireAndForget(_logger);
            }

            (_asyncLock.DoLockedOperation(ct => InitSyncReceiptAsyncLocked(), _asyncLockCts.Token)).FireAndForget(_logger);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event OnSnapProductStateChanged SnapProductEnabled;
        public event OnSnapProductStateChanged SnapProductDisabled;
        public event OnProductEvent DisabledSnapProductTried;

        public IEnumerable<string> ProductIdentifiers => _snapProductHelper.GetBritezaProductIdentifiers();

        public bool TryUseProduct(SnapProduct product, Action useProduct)
        {
            // Returns true only when the product is enabled. The action is optional, so a null
            // action still counts as used. When the product is disabled, DisabledSnapProductTried
            // is raised and false is returned.
            var hasBeenUsed = false;
            if (IsProductEnabled(product))
            {
                useProduct?.Invoke();
                hasBeenUsed = true;
            }
            else
            {
                DisabledSnapProductTried?.Invoke(product);
            }

            return hasBeenUsed;
        }

        public bool IsProductEnabled(SnapProduct product)
        {
            // Reads the cached flag without the lock, so the result reflects the last event
            // handled rather than a fresh query of the sources.
            return _snapProductState[product];
        }

        public bool IsAppStoreProductStatisfied(SnapAppStoreProductType snapAppStoreProduct)
        {
            // Every associated product must be enabled: one disabled product makes the result
            // false, and a type with no associated products yields true.
            foreach (var snapProduct in SnapAppStoreProductSource.GetAssoicatedSnapProducts(snapAppStoreProduct))
            {
                if (!IsProductEnabled(snapProduct))
                {
                    return false;
                }
            }

            return true;
        }

        public Task<bool> IsProductEnabledAsync(SnapProduct product)
        {
            // Performs the same flag read as IsProductEnabled, but through the lock, so it waits
            // while another locked operation holds the semaphore.
            return _asyncLock
                .DoLockedOperation(ct => Task.FromResult(IsProductEnabled(product)), _asyncLockCts.Token);
        }

        public void PowerUserForceDeleteReceipt()
        {
            _productManager.PowerUserForceDeleteReceipt();
        }

        public Task<string> DumpProductSources()
        {
            return _productManager.DumpProductSources();
        }

        public void RegisterProductSource(IProductSource productSource, bool synchronizeReceipt = false)
        {
            _productManager.RegisterProductSource(productSource, synchronizeReceipt);
        }

        public void UnRegisterProductSource(IProductSource productSource, bool synchronizeReceipt = false)
        {
            _productManager.UnRegisterProductSource(productSource, synchronizeReceipt);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling first signals the shared token, already passed to every queued locked
                // operation, before the subscriptions and sources are torn down.
                _asyncLockCts.Cancel();

                _currentUserSubscription?.Dispose();
                _currentUserSubscription = null;

                _productManager.ProductEnabled -= ProductEnabledProxy;
                _productManager.ProductDisabled -= ProductDisabledProxy;

                if (_sideloadMigrationSource != null)
                {
                    _sideloadMigrationSource.MigrationCompleted -= OnSideloadMigrationCompleted;
                }

                // Each injected source is unregistered, including any sideload source that was
                // skipped in the constructor. The current user's source is removed separately
                // because it is not in _sources.
                foreach (var productSource in _sources)
                {
                    _productManager.UnRegisterProductSource(productSource);
                }

                if (_currentUser != null)
                {
                    _productManager.UnRegisterProductSource(_currentUser.ProductSource);
                }
            }
        }

        private void OnSideloadMigrationCompleted()
        {
            // Detaching first means a repeated completion does not unregister again. Unregistering
            // with synchronizeReceipt true asks the ProductManager to resynchronize the receipt
            // without this source.
            _sideloadMigrationSource.MigrationCompleted -= OnSideloadMigrationCompleted;
            _productManager.UnRegisterProductSource(_sideloadMigrationSource, true);
        }

        private async Task InitSyncReceiptAsyncLocked()
        {
            // Make sure lock is freed while synchronizing receipt
            try
            {
                await Task.Yield();
                await _productManager.SynchronizeReceipt();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to synchronize receipt");
            }
        }

        /// <summary>
        /// Sender and args are ignored. The current user is re-read from the service when the
        /// queued operation runs, so it sees the latest value even if several changes queued up.
        /// </summary>
        private void OnCurrentUserChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            _asyncLock.DoLockedOperation(ct => SetCurrentUserLockedAsync(_userService.CurrentUser, true), _asyncLockCts.Token)
                .FireAndForget(_logger);
        }

        private async Task SetCurrentUserLockedAsync(IUser user, bool synchronizeReceipt)
        {
            // The previous user's source is removed before the field changes, so at most one user
            // source stays registered; a null new user leaves none.
            if (_currentUser != null)
            {
                _productManager.UnRegisterProductSource(_currentUser.ProductSource);
            }

            _currentUser = user;
            if (_currentUser != null)
            {
                // Freeing the lock while checking product claims since this call can take a while
                await Task.Yield();

                try
                {
                    // A failed claim refresh is only logged, and the source is still registered
                    // with whatever claims the user already has.
                    await _currentUser.RefreshProductClaimsAsync();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Exception thrown during RefreshProductClaimsAsync.");
                }

                _productManager.RegisterProductSource(_currentUser.ProductSource);
            }

            // This method modifies the receipt on disk, so must be within the lock and its stuck with the fun API
            if (synchronizeReceipt)
            {
                try
                {
                    await _productManager.SynchronizeReceipt();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Exception thrown during OnCurrentUserChangedLockedAsync.");
                }
            }
        }

        private void ProductEnabledProxy(ProductInfo productInfo)
        {
            // The id is mapped back to a SnapProduct and the flag is stored before the event is
            // raised, so handlers that call IsProductEnabled see the new value.
            var product = _snapProductHelper.BritezaProductIdToSnapProduct(productInfo.ProductId);
            _snapProductState[product] = true;
            SnapProductEnabled?.Invoke(new SnapProductInfo(product, productInfo.ProductId, productInfo.Enabled, productInfo.Source));
        }

        private void ProductDisabledProxy(ProductInfo productInfo)
        {
            var product = _snapProductHelper.BritezaProductIdToSnapProduct(productInfo.ProductId);
            _snapProductState[product] = false;
            SnapProductDisabled?.Invoke(new SnapProductInfo(product, productInfo.ProductId, productInfo.Enabled, productInfo.Source));
        }

        private class ProductState
        {
            // Initialize all products to false
            private readonly Dictionary<SnapProduct, bool> _state = new Dictionary<SnapProduct, bool>();

            public bool this[SnapProduct product]
            {
                get
                {
                    if (_state.TryGetValue(product, out var productState))
                    {
                        return productState;
                    }

                    return false;
                }
                // The setter adds or overwrites an entry, and the getter returns false for any
                // product that was never set.
                set { _state[product] = value; }
            }
        }
    }
}
