/*
 * Drives one store item card: it loads the item's price, name and description from the app store,
 * tracks whether the item is available, being bought, being restored or already owned, and exposes
 * flags the view uses to show or hide the buy button, restore button, status text and spinner. The
 * constructor subscribes to product-manager, store and web-connection events, sets the first state
 * from the product manager, then either formats a supplied store product or starts an unawaited
 * request for it. Any change in web connection status requests the product again. The purchase and
 * restore commands start store operations, and the store's transaction events then move the state
 * on. Dispose removes the event subscriptions taken in the constructor.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.Extensions.Logging;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// The setters below raise change notifications for every derived flag that reads their field,
    /// so the visibility flags and command states stay in step with the raw values.
    /// </summary>
    public class StoreProductViewModel : SnapViewModelBase, IDisposable, ILocalizable
    {
        private readonly CommandDictionary _commands;

        /// <summary>
        /// These services are resolved in field initializers, which run before the constructor
        /// body, so they are in place when the constructor subscribes to their events.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<StoreProductViewModel>>();
        private readonly IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        private readonly SnapAppStore _store = CoreIoc.Provider.Resolve<SnapAppStore>();
        private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        private readonly ISnapProductManager _productManager = CoreIoc.Provider.Resolve<ISnapProductManager>();

        /// <summary>
        /// A non-empty name or description key overrides the text the store supplies; see Localize
        /// and SetProduct.
        /// </summary>
        private readonly string _customProductNameKey;
        /// <summary>
        /// Holds the inverse of showBuyButton so HideBuyButton can OR it directly with the other
        /// hide conditions.
        /// </summary>
        private readonly bool _hideBuyButton;
        private readonly bool _showRestoreButton;

        private AlertDialogViewModel _alertDialogViewModel;
        /// <summary>
        /// Not readonly because SetDescriptionKey can replace it after construction.
        /// </summary>
        private string _customProductDescriptionKey;
        private StoreProductState _productState;
        private bool _isUserInteracting;
        private string _productName;
        private IBritezaImage _productImage;
        private string _productDescription;
        private string _productPriceString;
        private string _restorePurchaseString;
        /// <summary>
        /// A non-empty value means the product could not be shown; through HideStoreUI it hides the
        /// buy and restore buttons and the status text.
        /// </summary>
        private string _productRequestErrorString;

        public StoreProductViewModel(
            SnapAppStoreProductType snapAppStoreProduct,
            IBritezaImage productImage,
            string customProductNameKey,
            string customProductDescriptionKey,
            bool showBuyButton,
            bool showRestoreButton,
            SnapAppStoreProduct storeProduct = null)
        {
            SnapProduct = snapAppStoreProduct;
            ProductImage = productImage;
            _customProductNameKey = customProductNameKey;
            _customProductDescriptionKey = customProductDescriptionKey;
            _hideBuyButton = !showBuyButton;
            _showRestoreButton = showRestoreButton;
            // Each subscription here is undone in Dispose(bool); until Dispose runs, these
            // services hold a reference to this card and keep calling its handlers.
            _productManager.SnapProductEnabled += OnProductEnabled;
            _productManager.SnapProductDisabled += OnProductDisabled;
            _store.TransactionCompleted += OnTransactionCompleted;
            _store.TransactionInProgress += OnTransactionInProgress;
            _store.TransactionFailed += OnTransactionFailed;
            _store.RestoreCompleted += OnRestoreCompleted;
            _store.RestoreFailed += OnRestoreFailed;
            _connectionService.StatusChanged += OnWebConnectionStatusChanged;
            // The starting state is only Purchased or Available; Purchasing and Restoring are set
            // later by store events or the restore command.
            ProductState = _productManager.IsAppStoreProductStatisfied(snapAppStoreProduct) ? StoreProductState.Purchased : StoreProductState.Available;
            _commands = new CommandDictionary();
            // Localize runs before the product is set or requested so that a custom ProductName is
            // already in place when SetProduct or RequestProduct build error messages that include
            // it.
            Localize();
            if (storeProduct == null)
            {
                // Not awaited: RequestProduct turns the spinner on before its first await, so the
                // constructor returns with ShowSpinner already true.
                RequestProduct(SnapProduct).FireAndForget(_logger);
            }
            else
            {
                SetProduct(storeProduct);
            }
            
        }

        /// <summary>
        /// Card for the store item a request asked for, showing the store's own name and
        /// description. When the request brought no product, the item is requested again.
        /// </summary>
        public StoreProductViewModel(SnapProductRequestResult request)
            : this(request.SnapAppStoreProductType, null, null, null, true, false, request.Products?.FirstOrDefault())
        {
        }

        /// <summary>
        /// The product this card represents; every store event handler ignores events for other
        /// products by comparing against it.
        /// </summary>
        public SnapAppStoreProductType SnapProduct { get; }

        /// <summary>
        /// Besides its own change, the setter re-raises the state text, both commands (so the view
        /// re-reads their can-execute predicates) and the three visibility flags that depend on the
        /// state.
        /// </summary>
        public StoreProductState ProductState
        {
            get { return _productState; }
            private set
            {
                // Returning on an equal value keeps repeated events that report the same state
                // from re-notifying the view.
                if (_productState == value)
                {
                    return;
                }

                _productState = value;
                RaisePropertyChanged(() => ProductStateString);
                RaisePropertyChanged(() => PurchaseProductCommand);
                RaisePropertyChanged(() => RestorePurchaseCommand);
                RaisePropertyChanged(() => RestorePurchaseHidden);
                RaisePropertyChanged(() => HideBuyButton);
                RaisePropertyChanged(() =>HideStatus);
                RaisePropertyChanged(() => ProductState);
            }
        }

        /// <summary>
        /// Set to true when the user starts a purchase or restore; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool IsUserInteracting
        {
            get { return _isUserInteracting; }

            private set
            {
                if (_isUserInteracting == value)
                {
                    return;
                }

                _isUserInteracting = value;
                RaisePropertyChanged(() => IsUserInteracting);
            }
        }

        public string ProductName
        {
            get => _productName;
            private set
            {
                // Ordinal comparison treats two nulls as equal, so assigning the same text again
                // raises no notification.
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }

        public IBritezaImage ProductImage
        {
            get { return _productImage; }
            private set
            {
                if (Equals(_productImage, value))
                {
                    return;
                }

                _productImage = value;
                RaisePropertyChanged(() => ProductImage);
            }
        }

        public string ProductDescription
        {
            get { return _productDescription; }
            private set
            {
                if (string.Equals(_productDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productDescription = value;
                RaisePropertyChanged(() => ProductDescription);
            }
        }

        public string ProductPriceString
        {
            get { return _productPriceString; }
            private set
            {
                if (string.Equals(_productPriceString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productPriceString = value;
                RaisePropertyChanged(() => ProductPriceString);
            }
        }

        /// <summary>
        /// Computed on each read from ProductState; the ProductState setter raises its change.
        /// </summary>
        public string ProductStateString => GetStateString();

        public string RestorePurchaseString
        {
            get { return _restorePurchaseString; }
            private set
            {
                if (string.Equals(_restorePurchaseString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _restorePurchaseString = value;
                RaisePropertyChanged(() => RestorePurchaseString);
            }
        }

        public string ProductRequestErrorString
        {
            get { return _productRequestErrorString; }
            // Besides its own change, the setter re-raises HasProductRequestError and every flag
            // built on HideStoreUI.
            private set
            {
                if (string.Equals(_productRequestErrorString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productRequestErrorString = value;
                RaisePropertyChanged(() => HasProductRequestError);
                RaisePropertyChanged(() => HideStoreUI);
                RaisePropertyChanged(() => RestorePurchaseHidden);
                RaisePropertyChanged(() => HideBuyButton);
                RaisePropertyChanged(() => HideStatus);
                RaisePropertyChanged(() => ProductRequestErrorString);
            }
        }

        /// <summary>
        /// Enabled only while the state is Available; this command does not change the state
        /// itself, it waits for the store's TransactionInProgress event to set Purchasing.
        /// </summary>
        public ICommand PurchaseProductCommand => _commands.Get(
            async () =>
            {
                IsUserInteracting = true;

                await _store.PurchaseProductAsync(SnapProduct);
            },
            () => ProductState == StoreProductState.Available);

        public ICommand RestorePurchaseCommand => _commands.Get(
            async () =>
            {
                IsUserInteracting = true;
                // Setting Restoring before the await disables both commands at once, since both
                // require Available.
                ProductState = StoreProductState.Restoring;

                await _store.RestorePurchasesAsync();
            },
            () => ProductState == StoreProductState.Available);

        private bool _showSpinner;

        /// <summary>
        /// True from the start of RequestProduct until its result has been applied, whether that
        /// result is a product or an error.
        /// </summary>
        public bool ShowSpinner
        {
            get => _showSpinner;
            private set
            {
                if (_showSpinner == value)
                {
                    return;
                }

                _showSpinner = value;
                RaisePropertyChanged(() => HideStoreUI);
                RaisePropertyChanged(() => RestorePurchaseHidden);
                RaisePropertyChanged(() => HideBuyButton);
                RaisePropertyChanged(() => HideStatus);
                RaisePropertyChanged(() => ShowSpinner);
            }
        }

        public bool HasProductRequestError => !string.IsNullOrEmpty(ProductRequestErrorString);

        /// <summary>
        /// For example, while a request is running or after it failed, HideStoreUI is true and the
        /// buy button, restore button and status are all hidden.
        /// </summary>
        public bool HideStoreUI => ShowSpinner || HasProductRequestError;

        /// <summary>
        /// The restore button shows only when the card was created with showRestoreButton, the item
        /// is not yet owned and no spinner or error is shown; it also stays visible during
        /// Purchasing and Restoring.
        /// </summary>
        public bool RestorePurchaseHidden => !_showRestoreButton || ProductState == StoreProductState.Purchased || HideStoreUI;

        /// <summary>
        /// The buy button shows only when allowed at construction, the store UI is visible and the
        /// state is exactly Available; Purchasing, Restoring and Purchased all hide it.
        /// </summary>
        public bool HideBuyButton => _hideBuyButton ||
                                     HideStoreUI ||
                                     ProductState != StoreProductState.Available;

        /// <summary>
        /// The status text is hidden in the Available state, which matches GetStateString returning
        /// null for it.
        /// </summary>
        public bool HideStatus => ProductState == StoreProductState.Available ||
                                  HideStoreUI;

        public void Dispose()
        {
            // Standard dispose pattern: the managed cleanup lives in Dispose(bool) and
            // finalization is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Re-reads the restore title on every call but applies the custom name and description
        /// only when their keys are non-empty, so text taken from the store is otherwise left as it
        /// is.
        /// </summary>
        public void Localize()
        {
            RestorePurchaseString = Strings.RestorePurchaseTitle;

            if (!string.IsNullOrEmpty(_customProductNameKey))
            {
                ProductName = Localizer.Instance.Localize(_customProductNameKey, Strings.Culture);
            }

            if (!string.IsNullOrEmpty(_customProductDescriptionKey))
            {
                ProductDescription = Localizer.Instance.Localize(_customProductDescriptionKey, Strings.Culture);
            }
        }

        /// <summary>
        /// An empty or null key makes Localize skip the description, so the current text stays; it
        /// does not bring back the store's description.
        /// </summary>
        public void SetDescriptionKey(string descriptionKey)
        {
            _customProductDescriptionKey = descriptionKey;
            Localize();
        }

        /// <summary>
        /// Only the disposing path does work, removing each event subscription made in the
        /// constructor; a false argument does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _productManager.SnapProductEnabled -= OnProductEnabled;
                _productManager.SnapProductDisabled -= OnProductDisabled;
                _store.TransactionCompleted -= OnTransactionCompleted;
                _store.TransactionInProgress -= OnTransactionInProgress;
                _store.TransactionFailed -= OnTransactionFailed;
                _store.RestoreCompleted -= OnRestoreCompleted;
                _store.RestoreFailed -= OnRestoreFailed;
                _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
            }
        }

        private async Task RequestProduct(SnapAppStoreProductType product)
        {
            // The old error is cleared and the spinner shown before the await, so a repeated
            // request starts from a clean view.
            ProductRequestErrorString = null;
            ShowSpinner = true;

            var result = await _store.RequestProducts(new[] { product });

            if (!result.Success)
            {
                var requestError = result.LocalizedError;
                // The store's own localized error wins; only when it is empty and the store cannot
                // be shown is a restriction message built, naming the product when a name is
                // known.
                if (string.IsNullOrEmpty(requestError) && !_store.CanShowStore)
                {
                    if (string.IsNullOrWhiteSpace(ProductName))
                    {
                        requestError = Strings.StoreAccessRestricted;
                    }
                    else
                    {
                        requestError = string.Format(Strings.StoreAccessRestrictedFormat, ProductName);
                    }
                }

                // If the store gave no error text and the store can be shown, this assigns an
                // empty or null value, so no error is shown and the store UI returns without a
                // price.
                ProductRequestErrorString = requestError;
                ShowSpinner = false;

                return;
            }

            // Only the first returned product is used; a null from an empty list is handled by
            // SetProduct.
            var storeProduct = result.Products.FirstOrDefault();
            SetProduct(storeProduct);
            ShowSpinner = false;
        }

        /// <summary>
        /// A valid product clears any error, sets the price string and fills in the name and
        /// description only where no custom key overrides them. A null or invalid product yields an
        /// error message instead: a no-products message when the store can be shown, a
        /// store-restricted message otherwise, each with the product name inserted when one is
        /// known.
        /// </summary>
        private void SetProduct(SnapAppStoreProduct storeProduct)
        {
            if (storeProduct != null && storeProduct.IsValid)
            {
                ProductRequestErrorString = null;
                ProductPriceString = CreateFriendlyPriceString(storeProduct);

                if (string.IsNullOrEmpty(_customProductNameKey))
                {
                    ProductName = storeProduct.Name;
                }

                if (string.IsNullOrEmpty(_customProductDescriptionKey))
                {
                    ProductDescription = storeProduct.Description;
                }

                return;
            }

            if (_store.CanShowStore)
            {
                if (string.IsNullOrWhiteSpace(ProductName))
                {
                    ProductRequestErrorString = Strings.AppStoreAvailabilityNoProducts2;
                }
                else
                {
                    ProductRequestErrorString = string.Format(Strings.AppStoreAvailabilityNoProducts2Format, ProductName);
                }
                return;
            }

            if (string.IsNullOrWhiteSpace(ProductName))
            {
                ProductRequestErrorString = Strings.StoreAccessRestricted;
            }
            else
            {
                ProductRequestErrorString = string.Format(Strings.StoreAccessRestrictedFormat, ProductName);
            }
        }

        /// <summary>
        /// Ownership is re-read from the product manager for any enabled or disabled product, not
        /// only this card's.
        /// </summary>
        private void OnProductEnabled(SnapProductInfo productInfo)
        {
            ProductState = _productManager.IsAppStoreProductStatisfied(SnapProduct) ? StoreProductState.Purchased : StoreProductState.Available;
        }

        private void OnProductDisabled(SnapProductInfo productInfo)
        {
            ProductState = _productManager.IsAppStoreProductStatisfied(SnapProduct) ? StoreProductState.Purchased : StoreProductState.Available;
        }

        /// <summary>
        /// async void because it is an event handler. The state is taken from the product manager
        /// rather than assumed Purchased, so a completed transaction that did not satisfy the
        /// product leaves the card Available.
        /// </summary>
        private async void OnTransactionCompleted(SnapAppStoreProductType product, bool isRestore)
        {
            if (product != SnapProduct)
            {
                return;
            }

            ProductState = _productManager.IsAppStoreProductStatisfied(product) ? StoreProductState.Purchased : StoreProductState.Available;

            try
            {
                // Runs only after the state has been set, so a failure here cannot leave the card
                // stuck in Purchasing or Restoring.
                await CoreIoc.Provider.Resolve<SnapApplication>().UpdateQuadaDorPurchases();
            }
            catch (Exception)
            {
                // Since we use the app store as a provider, we will not display any errors that arise from this operation
            }
        }

        private void OnTransactionInProgress(SnapAppStoreProductType product, bool isRestore)
        {
            if (product != SnapProduct)
            {
                return;
            }

            // The isRestore flag picks which in-progress state and status text the card shows.
            ProductState = isRestore ? StoreProductState.Restoring : StoreProductState.Purchasing;
        }

        private void OnTransactionFailed(SnapAppStoreProductType product, bool isRestore, bool errorHandled, string localizedError)
        {
            if (product != SnapProduct)
            {
                return;
            }

            // When the store has not already handled the error, an alert shows the store's
            // already-localized text unchanged; in every case for this product the state then
            // returns to Available.
            if (!errorHandled)
            {
                // Kept in a field so the OK callback can close this exact dialog instance and then
                // drop the reference.
                _alertDialogViewModel = new AlertDialogViewModel(
                    new DefaultLocalizedTextProvider("StoreError"),
                    new PassthroughLocalizedTextProvider(localizedError),
                    "GenericOK",
                    null,
                    (obj) =>
                    {
                        _dialogPresenter.CloseDialog(_alertDialogViewModel);
                        _alertDialogViewModel = null;
                    });

                var info = new StandardDialogInfo(_alertDialogViewModel, null);

                _dialogPresenter.ShowDialog(info);
            }

            ProductState = StoreProductState.Available;
        }

        /// <summary>
        /// Ends a restore: the state becomes Purchased or Available according to the product
        /// manager, leaving Restoring.
        /// </summary>
        private void OnRestoreCompleted()
        {
            ProductState = _productManager.IsAppStoreProductStatisfied(SnapProduct) ? StoreProductState.Purchased : StoreProductState.Available;
        }

        private void OnRestoreFailed(string localizedError, bool errorHandled)
        {
            // Restore failures change only the state; this handler shows no dialog.
            ProductState = _productManager.IsAppStoreProductStatisfied(SnapProduct) ? StoreProductState.Purchased : StoreProductState.Available;
        }

        private void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
        {
            // Runs on every status change, whether the connection was gained or lost, and shows
            // the spinner again while the request runs.
            RequestProduct(SnapProduct).FireAndForget(_logger);
        }

        /// <summary>
        /// Available, and any value not listed, map to null, so no status text is shown.
        /// </summary>
        private string GetStateString()
        {
            switch (ProductState)
            {
                case StoreProductState.Purchasing:
                    return Strings.Purchasing;
                case StoreProductState.Restoring:
                    return Strings.Restoring;
                case StoreProductState.Purchased:
                    return Strings.Purchased;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The introductory-offer check must come first, because every product that passes it also
        /// has a subscription period and would otherwise be formatted as a plain subscription.
        /// </summary>
        private static string CreateFriendlyPriceString(SnapAppStoreProduct storeProduct)
        {
            if (IsSubscriptionProductWithIntroductoryOffer(storeProduct))
            {
                // Both .Value reads have values here because
                // IsSubscriptionProductWithIntroductoryOffer checked HasValue on each.
                return CreateIntroductoryPriceString(storeProduct.Price, storeProduct.SubscriptionPeriod.Value, storeProduct.IntroductoryPrice.Value);
            }

            if (IsSubscriptionProduct(storeProduct))
            {
                return CreateFriendlySubscriptionString(storeProduct.Price, storeProduct.SubscriptionPeriod.Value);
            }

            return CreateFriendlyIapString(storeProduct.Price);
        }

        /// <summary>
        /// For a one-off purchase priced "$0.99" the result is the Buy string, a space, then
        /// "$0.99".
        /// </summary>
        private static string CreateFriendlyIapString(string price)
        {
            return Strings.Buy + " " + price;
        }

        private static string CreateFriendlySubscriptionString(string price, SubscriptionPeriod subscriptionPeriod)
        {
            var priceUnitString = GetSubscriptionPriceString(price, subscriptionPeriod);
            // The Subscribe title, a space, then the per-period price from
            // GetSubscriptionPriceString.
            return Strings.SubscribeTitle + " " + priceUnitString;
        }

        private static string CreateIntroductoryPriceString(string price, SubscriptionPeriod subscriptionPeriod, ProductDiscount productDiscount)
        {
            var subscriptionString = CreateFriendlySubscriptionString(price, subscriptionPeriod);
            var introductoryString = GetIntroductoryPriceString(productDiscount);

            // GetIntroductoryPriceString returns null for offers it does not describe, and the
            // plain subscription text is used alone.
            if (string.IsNullOrWhiteSpace(introductoryString))
            {
                return subscriptionString;
            }

            // For example an introductory text followed by " - " and the subscription text, in
            // that order.
            return introductoryString + " - " + subscriptionString;
        }

        private static string GetIntroductoryPriceString(ProductDiscount productDiscount)
        {
            // Only an introductory free trial whose period is exactly one unit produces text; any
            // other discount returns null.
            if (productDiscount.PaymentMode != ProductDiscountPaymentMode.FreeTrial ||
                productDiscount.Type != ProductDiscountType.Introductory ||
                productDiscount.SubscriptionPeriod.Value.NumberOfUnits != 1)
            {
                return null;
            }

            var periodString = GetSubscriptionPeriodUnitString(productDiscount.SubscriptionPeriod.Value);
            // For a trial of 2 periods of one week, the format receives 2 and the singular week
            // title, since NumberOfUnits is 1.
            return string.Format(Strings.IntroductoryPriceFormat, productDiscount.NumberOfPeriods, periodString);
        }

        private static string GetSubscriptionPriceString(string price, SubscriptionPeriod subscriptionPeriod)
        {
            string periodName = GetSubscriptionPeriodUnitString(subscriptionPeriod);
            // For "$9.99" every 3 months this gives "$9.99 / 3 " followed by the plural months
            // title; for 1 month it gives "$9.99 / " followed by the singular month title.
            if (subscriptionPeriod.NumberOfUnits > 1)
            {
                return $"{price} / {subscriptionPeriod.NumberOfUnits} {periodName}";
            }

            return price + " / " + periodName;
        }

        /// <summary>
        /// More than one unit picks the plural title; one or zero units pick the singular. An
        /// unknown unit gives an empty string.
        /// </summary>
        private static string GetSubscriptionPeriodUnitString(SubscriptionPeriod subscriptionPeriod)
        {
            var unit = subscriptionPeriod.Unit;
            var numberOfUnits = subscriptionPeriod.NumberOfUnits;
            
            switch (unit)
            {
                case SubscriptionPeriodUnit.Day: return numberOfUnits > 1 ? Strings.DaysTitle : Strings.DayTitle;
                case SubscriptionPeriodUnit.Week: return numberOfUnits > 1 ? Strings.WeeksTitle : Strings.WeekTitle;
                case SubscriptionPeriodUnit.Month: return numberOfUnits > 1 ? Strings.MonthsTitle : Strings.MonthTitle;
                case SubscriptionPeriodUnit.Year: return numberOfUnits > 1 ? Strings.YearsTitle : Strings.YearTitle;
                default: return "";
            }
        }

        /// <summary>
        /// The product must be eligible for the offer and carry both an introductory price and a
        /// subscription period.
        /// </summary>
        private static bool IsSubscriptionProductWithIntroductoryOffer(SnapAppStoreProduct storeProduct)
        {
            return storeProduct.IsEligibleForIntroOffer &&
                   storeProduct.IntroductoryPrice.HasValue &&
                   storeProduct.SubscriptionPeriod.HasValue;
        }

        private static bool IsSubscriptionProduct(SnapAppStoreProduct storeProduct)
        {
            return storeProduct.SubscriptionPeriod.HasValue;
        }

        /// <summary>
        /// Hands back the text it was built with for any culture, which suits store error messages
        /// that arrive already localized.
        /// </summary>
        public class PassthroughLocalizedTextProvider : ILocalizedTextProvider
        {
            private readonly string _text;

            public PassthroughLocalizedTextProvider(string text)
            {
                _text = text;
            }

            public string GetLocalizedText(CultureInfo culture = null)
            {
                return _text;
            }
        }
    }
}
