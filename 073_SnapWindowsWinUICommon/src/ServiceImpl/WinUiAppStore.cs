/*
 * Implements the activation-key app store by wrapping a lazily created WinUiQlmAppStore. Product
 * lookups go through QuadaDor.TryOperation over a fixed local product table. Purchases and
 * restores open the product's store page, then show an activation dialog whose result is passed to
 * the inner store's restore. The five public events are relays: each attaches to the matching
 * inner-store event when its first handler is added and detaches when the last one is removed.
 * Restore failures from the key-entry flow show a retry alert that re-enters the flow with the
 * last key; other failures go straight to subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Windows.Storage;
using DefaultLocalizedTextProvider = Snap.Core.Locale.DefaultLocalizedTextProvider;
using IDialogPresenter = Snap.Core.ViewModels.Common.IDialogPresenter;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    internal class WinUiAppStore : IActivationKeyAppStore
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiAppStore>>();
        /// <summary>
        /// These four services are static and resolved from CoreIoc on first access by the
        /// properties below, so every instance shares one copy for the life of the process.
        /// </summary>
        private static IDialogPresenter _dialogPresenter;
        private static SnapApplication _snapApplication;
        private static AppLauncherService _appLauncher;
        /// <summary>
        /// The inner store is created only when first touched. That happens either through a call
        /// that delegates to it or when the first handler is added to any of the five events.
        /// </summary>
        private readonly Lazy<WinUiQlmAppStore> _appStore = new Lazy<WinUiQlmAppStore>(FactoryAppStore);
        /// <summary>
        /// Maps a product's QlmId to its store page URI. It is filled by RequestProductsAsync and
        /// read by PurchaseProductAsync; products never requested fall back to a static URI there.
        /// </summary>
        private readonly Dictionary<string, Uri> _productUriMap = new Dictionary<string, Uri>();
        private static QuadaDorApi _quadaDorApi;
        /// <summary>
        /// Non-null while an activation dialog is open; OnStoreActivationKeyDialogClosed completes
        /// it with the dialog's modal result and entered key.
        /// </summary>
        private TaskCompletionSource<Tuple<ModalResult, string>> _activationDialogTcs;
        private StoreActivationDialogViewModel _activationDialogViewModel;
        private AlertDialogViewModel _failedRestoreAlertDialogViewModel;

        private static IDialogPresenter DialogPresenter => _dialogPresenter ??= CoreIoc.Provider.Resolve<IDialogPresenter>();

        private static SnapApplication SnapApplication => _snapApplication ??= CoreIoc.Provider.Resolve<SnapApplication>();

        private static AppLauncherService AppLauncher => _appLauncher ??= CoreIoc.Provider.Resolve<AppLauncherService>();

        private static QuadaDorApi QuadaDorApi => _quadaDorApi ??= CoreIoc.Provider.Resolve<QuadaDorApi>();

        private WinUiQlmAppStore AppStore => _appStore.Value;

        public event OnTransactionEvent TransactionCompleted
        {
            add
            {
                // The inner store is subscribed only when this relay has no handlers yet, so it is
                // attached once however many handlers are added; the other four events follow the
                // same pattern.
                if (_onTransactionCompleted?.GetInvocationList()?.Length is null or 0)
                    AppStore.TransactionCompleted += OnAppStoreTransactionCompleted;
                _onTransactionCompleted += value;
            }
            remove
            {
                // The check runs before the removal, so a count of 1 means the handler list is
                // about to become empty and the inner-store link is dropped with it.
                if (_onTransactionCompleted?.GetInvocationList()?.Length is 1)
                    AppStore.TransactionCompleted -= OnAppStoreTransactionCompleted;
                _onTransactionCompleted -= value;
            }
        }

        private event OnTransactionEvent _onTransactionCompleted;

        public event OnTransactionFailed TransactionFailed
        {
            add
            {
                if (_onTransactionFailed?.GetInvocationList()?.Length is null or 0)
                    AppStore.TransactionFailed += OnAppStoreTransactionFailed;
                _onTransactionFailed += value;
            }
            remove
            {
                if (_onTransactionFailed?.GetInvocationList()?.Length is 1)
                    AppStore.TransactionFailed -= OnAppStoreTransactionFailed;
                _onTransactionFailed -= value;
            }
        }

        private event OnTransactionFailed _onTransactionFailed;

        public event OnTransactionEvent TransactionInProgress
        {
            add
            {
                if (_onTransactionInProgress?.GetInvocationList()?.Length is null or 0)
                    AppStore.TransactionInProgress += OnAppStoreTransactionInProgress;
                _onTransactionInProgress += value;
            }
            remove
            {
                if (_onTransactionInProgress?.GetInvocationList()?.Length is 1)
                    AppStore.TransactionInProgress -= OnAppStoreTransactionInProgress;
                _onTransactionInProgress -= value;
            }
        }

        private event OnTransactionEvent _onTransactionInProgress;

        public event OnRestoreCompleted RestoreCompleted
        {
            add
            {
                if (_onRestoreCompleted?.GetInvocationList()?.Length is null or 0)
                    AppStore.RestoreCompleted += OnAppStoreRestoreCompleted;
                _onRestoreCompleted += value;
            }
            remove
            {
                if (_onRestoreCompleted?.GetInvocationList()?.Length is 1)
                    AppStore.RestoreCompleted -= OnAppStoreRestoreCompleted;
                _onRestoreCompleted -= value;
            }
        }

        private event OnRestoreCompleted _onRestoreCompleted;

        public event OnRestoreFailed RestoreFailed
        {
            add
            {
                if (_onRestoreFailed?.GetInvocationList()?.Length is null or 0)
                    AppStore.RestoreFailed += OnAppStoreRestoreFailed;
                _onRestoreFailed += value;
            }
            remove
            {
                if (_onRestoreFailed?.GetInvocationList()?.Length is 1)
                    AppStore.RestoreFailed -= OnAppStoreRestoreFailed;
                _onRestoreFailed -= value;
            }
        }

        private event OnRestoreFailed _onRestoreFailed;

        public bool CanShowStore => true;

        /// <summary>
        /// Keeps the key from the last dialog-driven restore so the retry alert can offer it again
        /// as the dialog's seed.
        /// </summary>
        private string _retryRestoreActivationKey;
        /// <summary>
        /// Tells OnAppStoreRestoreFailed whether the restore in flight came from the key-entry
        /// dialog.
        /// </summary>
        private bool _isInternalRestore;

        public override string ToString()
        {
            return AppStore?.ToString();
        }

        private void OnAppStoreTransactionCompleted(string productId, bool isRestore)
        {
            _onTransactionCompleted?.Invoke(productId, isRestore);
        }

        private void OnAppStoreTransactionFailed(string productId, bool isRestore, bool errorHandled, string localizedError)
        {
            _onTransactionFailed?.Invoke(productId, isRestore, errorHandled, localizedError);
        }

        private void OnAppStoreTransactionInProgress(string productId, bool isRestore)
        {
            _onTransactionInProgress?.Invoke(productId, isRestore);
        }

        private void OnAppStoreRestoreCompleted()
        {
            _onRestoreCompleted?.Invoke();
        }

        private void OnAppStoreRestoreFailed(string localizedError, bool errorHandled)
        {
            // Only restores started from the key-entry dialog get the retry alert. Restores from
            // the refresh dialog or from the public RestorePurchasesAsync(string) are reported to
            // subscribers as not handled.
            if (_isInternalRestore)
            {
                // The view model is kept in a field so the callback can close the very dialog it
                // belongs to.
                _failedRestoreAlertDialogViewModel = new AlertDialogViewModel(
                    new DefaultLocalizedTextProvider("StoreError"),
                    new StoreProductViewModel.PassthroughLocalizedTextProvider(localizedError),
                    "GenericTryAgain", "GenericCancel",
                    modalResult =>
                    {
                        DialogPresenter.CloseDialog(_failedRestoreAlertDialogViewModel);
                        _failedRestoreAlertDialogViewModel = null;

                        // Try Again re-runs the key-entry flow with no store page and the previous
                        // key as seed. Cancel reports the failure as handled, because the user has
                        // already seen the alert.
                        if (modalResult == ModalResult.Ok)
                        {
                            RestorePurchasesAsync(null, true,
                                _retryRestoreActivationKey).FireAndForget(_logger);
                        }
                        else
                            _onRestoreFailed?.Invoke(localizedError, true);
                    });
                DialogPresenter.ShowDialog(new StandardDialogInfo(_failedRestoreAlertDialogViewModel));
            }
            else
                _onRestoreFailed?.Invoke(localizedError, false);
        }

        public Task<Version> GetOriginalApplicationVersionAsync()
        {
            return AppStore.GetOriginalApplicationVersionAsync();
        }

        public Task<bool> IsProductPurchasedAsync(string productId)
        {
            return AppStore.IsProductPurchasedAsync(productId);
        }

        public async Task<ProductRequestResult> RequestProductsAsync(IEnumerable<string> productIds)
        {
            // Blank ids become the sentinel "InvalidProductID" and duplicates are dropped in
            // first-seen order, e.g. ["a", "", " ", "a"] becomes ["a", "InvalidProductID"].
            var validatedProductIds = new List<string>();
            foreach (var productId in productIds)
            {
                var id = productId;
                if (string.IsNullOrWhiteSpace(id))
                    id = "InvalidProductID";
                if (!validatedProductIds.Contains(id))
                    validatedProductIds.Add(id);
            }

            var countryInfoProvider = CoreIoc.Provider.Resolve<ICountryInfoProvider>();
            // The ISO code is passed to the product lookup and is null when no country info is
            // returned.
            var countryInfo = await countryInfoProvider.GetCurrentCountryInfoAsync();

            // TryOperation turns a failing lookup into an unsuccessful result, which is returned
            // below with its error message and no products.
            var result = await QuadaDor.TryOperation(() =>
                StubQuadaDorStoreRequestProducts(validatedProductIds, countryInfo?.IsoCode));

            if (!result.Success)
            {
                return new ProductRequestResult(null, false, result.Error.ErrorMessage);
            }

            var products = new List<StoreProduct>();
            foreach (var prod in result.Value.ValidProducts)
            {
                // Valid products come first, in lookup order, each with its display price. Their
                // store URIs are cached for PurchaseProductAsync, and a later request overwrites
                // an earlier entry for the same id.
                products.Add(new StoreProduct(true, prod.QlmId, prod.Name, prod.Description, prod.Price.DisplayPrice,
                    prod.Locale, null, null, null, false));
                _productUriMap[prod.QlmId] = prod.StoreUri;
            }

            foreach (var invalidProduct in result.Value.InvalidProducts)
            {
                // Invalid ids follow as unavailable products; the sentinel is turned back into a
                // null id, so blank inputs come back with no id.
                products.Add(new StoreProduct(false,
                    string.Equals(invalidProduct, "InvalidProductID", StringComparison.Ordinal)
                        ? null
                        : invalidProduct, null, null, string.Empty, null, null, null, null, false));
            }

            return new ProductRequestResult(products, true, null);
        }

        public async Task PurchaseProductAsync(string productId)
        {
            _onTransactionInProgress(productId, true);
            // Whether a key is already stored decides two things: whether it is added to the store
            // page query, and whether the dialog asks for a key or only refreshes.
            var activationKey = await AppStore.GetActivationKeyAsync();

            // Products not seen by RequestProductsAsync use the static included-products URI. If
            // that is unavailable too, no page is opened and only the dialog is shown.
            if (!_productUriMap.TryGetValue(productId, out var uri))
                uri = (await SnapApplication.GetStaticUri(SnapStaticUri.AccessIncludedProducts))?.Uri;
            if (uri != null)
            {
                var uriBuilder = new UriBuilder(uri);
                // The UI language, and the stored key when there is one, are appended after any
                // query the URI already has.
                var queryString = $"language={Strings.Culture.TwoLetterISOLanguageName}";
                if (!string.IsNullOrWhiteSpace(activationKey))
                    queryString += $"&&licenseKey={activationKey}";
                if (!string.IsNullOrEmpty(uriBuilder.Query))
                    uriBuilder.Query += "&&";
                uriBuilder.Query += queryString;
                uri = uriBuilder.Uri;
            }
            await RestorePurchasesAsync(uri, string.IsNullOrEmpty(activationKey));
        }

        public async Task RestorePurchasesAsync()
        {
            await RestorePurchasesAsync(null, true);
        }

        private async Task RestorePurchasesAsync(Uri productUri, bool requiresActivationKey, string activationKeySeed = null)
        {
            // A call made while a dialog is already open returns at once, without opening a page
            // or a dialog, so its request is dropped.
            if (_activationDialogTcs != null)
                return;
            
            // The store page is launched without waiting, so the dialog opens alongside it.
            if (AppLauncher != null && productUri != null)
                AppLauncher.LaunchApp(productUri).FireAndForget(_logger);

            _activationDialogTcs = new TaskCompletionSource<Tuple<ModalResult, string>>();

            // The key dialog gets the retry seed and is told whether a store page was opened; the
            // refresh dialog takes only the close callback.
            if (requiresActivationKey)
                _activationDialogViewModel = new StoreActivationKeyDialogViewModel(OnStoreActivationKeyDialogClosed, activationKeySeed, productUri != null);
            else
                _activationDialogViewModel = new StoreActivationRefreshDialogViewModel(OnStoreActivationKeyDialogClosed);
            DialogPresenter.ShowDialog(new StandardDialogInfo(_activationDialogViewModel));
            // Waits until OnStoreActivationKeyDialogClosed completes the task; the fields are then
            // cleared so a new flow can start.
            var result = await _activationDialogTcs.Task;
            _activationDialogTcs = null;
            _activationDialogViewModel = null;

            // Cancel reports a handled restore failure with no message and never reaches the inner
            // store.
            if (result.Item1 == ModalResult.Cancel)
                _onRestoreFailed(null, true);
            else
            {
                // Both values are set before the inner restore starts, so OnAppStoreRestoreFailed,
                // raised by it, sees which flow it belongs to and which key to offer again.
                _isInternalRestore = requiresActivationKey;
                _retryRestoreActivationKey = result.Item2;
                await AppStore.RestorePurchasesAsync(result.Item2);
            }
        }

        private void OnStoreActivationKeyDialogClosed(ModalResult result)
        {
            // Ignores closes that arrive when no activation flow is waiting.
            if (_activationDialogViewModel == null || _activationDialogTcs == null)
                return;

            DialogPresenter.CloseDialog(_activationDialogViewModel);
            // The key is read while the tuple is built, before SetResult, whose continuation may
            // run inline and clear _activationDialogViewModel.
            _activationDialogTcs.SetResult(new Tuple<ModalResult, string>(result,
                _activationDialogViewModel.ActivationKey));
        }

        public Task<string> GetActivationKeyAsync()
        {
            return AppStore.GetActivationKeyAsync();
        }

        public Task RestorePurchasesAsync(string activationKey)
        {
            // A key supplied by the caller is not a dialog flow, so its failures are forwarded
            // without the retry alert.
            _isInternalRestore = false;
            _retryRestoreActivationKey = null;

            return AppStore.RestorePurchasesAsync(activationKey);
        }

        public Task<PurchaseRelinquishmentResult> RelinquishPurchasesAsync()
        {
            return AppStore.RelinquishPurchasesAsync();
        }

        public void Localize()
        {
            // Each error listed gets its message from Strings in the current culture, with None
            // mapped to an empty string, and the table is handed to the inner store.
            var errorMessages = new Dictionary<AppStoreError, string>();
            errorMessages[AppStoreError.None] = "";
            errorMessages[AppStoreError.Unknown] = Strings.AppStoreErrorUnknown;
            errorMessages[AppStoreError.ServerUnavailable] = Strings.AppStoreErrorServerUnavailable;
            errorMessages[AppStoreError.LicenseActivationFailed] = Strings.AppStoreErrorLicenseActivationFailed;
            errorMessages[AppStoreError.LicenseDeactivationFailed] = Strings.AppStoreErrorLicenseDeactivationFailed;
            errorMessages[AppStoreError.LicenseKeyNotPersisted] = Strings.AppStoreErrorLicenseKeyNotPersisted;
            errorMessages[AppStoreError.LicenseActiveOnAnotherSystem] = Strings.AppStoreErrorLicenseActiveOnAnotherSystem;
            errorMessages[AppStoreError.LicenseInvalid] = Strings.AppStoreErrorLicenseInvalid;
            errorMessages[AppStoreError.LicenseActivationLimitReached] = Strings.AppStoreErrorLicenseActivationLimitReached;
            errorMessages[AppStoreError.LicenseExpired] = Strings.AppStoreErrorLicenseExpired;

            AppStore.Localize(errorMessages);
        }

        /// <summary>
        /// Answers product lookups synchronously from a fixed table of four ids, matched ordinally.
        /// Matched ids become products carrying the country code, with null for the other price
        /// fields. Every other id, including the blank sentinel, is returned as invalid.
        /// </summary>
        private static Task<QuadaDorStoreProductRequestResult> StubQuadaDorStoreRequestProducts(IEnumerable<string> productIds, string countryCode)
        {
            var validProducts = new List<QuadaDorStoreProduct>();
            var invalidProducts = new List<string>();
            foreach (var productId in productIds)
            {
                if (string.Equals(productId, "352ecc47-dd24-40f1-9eab-13ff6882c4d1",
                        StringComparison.Ordinal)) // speech
                {
                    var price = new QuadaDorStorePrice(countryCode, null, null, null);
                    validProducts.Add(new QuadaDorStoreProduct(null,"", "Speech", "", countryCode, "", null, price));
                }
                else if (string.Equals(productId, "f4875d8e-5a9f-4a4c-a816-8520f9970a90",
                             StringComparison.Ordinal)) // PODD
                {
                    var price = new QuadaDorStorePrice(countryCode, null, null, null);
                    validProducts.Add(new QuadaDorStoreProduct(null,"", "PODD ", "", countryCode, "", null, price));
                }
                else if (string.Equals(productId, "1db547be-e2dd-48cb-b955-612f79faad9e",
                             StringComparison.Ordinal)) // gateway
                {
                    var price = new QuadaDorStorePrice(countryCode, null, null, null);
                    validProducts.Add(new QuadaDorStoreProduct(null, "", "Gateway", "", countryCode, "", null, price));
                }
                else if (string.Equals(productId, "8e209598-69d3-4955-9ab5-fbbef4b401ab",
                             StringComparison.Ordinal)) // metacom
                {
                    var price = new QuadaDorStorePrice(countryCode, null, null, null);
                    validProducts.Add(new QuadaDorStoreProduct(null, "", "Metacom", "", countryCode, "", null, price));
                }
                else
                {
                    invalidProducts.Add(productId);
                }
            }

            return Task.FromResult(
                new QuadaDorStoreProductRequestResult(validProducts, invalidProducts));
        }

        private static WinUiQlmAppStore FactoryAppStore()
        {
            // The license definition comes from an embedded resource named after the executing
            // assembly plus a fixed suffix. The store's file path is Qlm.xml in the app's local
            // data folder.
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly == null)
                return null;
            var name = assembly.GetName().Name + ".SnapCoreFirst.lw.xml";
            return new WinUiQlmAppStore(assembly.GetManifestResourceStream(name),
                Path.Combine(ApplicationData.Current.LocalFolder.Path, "Qlm.xml"));
        }
    }
}
