/*
 * Adapts a QLM license to the app-store interface. An activation key is activated on the server,
 * written into a product properties file at the receipt path and stored as keys; purchase state is
 * then rebuilt from that file. The rebuilt state is cached in _productState, keyed by GUID string,
 * and each product is marked purchased only when its property is true and not expired. Restoring
 * raises transaction events only for products that became purchased since the last refresh.
 * Relinquishing releases the license, deletes keys and file, and reports what was owned. QLM and
 * store errors are mapped to AppStoreError and then to the optional localized strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using QlmLicenseLib;
using Snap.Core.Models;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiQlmAppStore : IActivationKeyAppStore
    {
        /// <summary>
        /// Created once in the constructor and used for every key, validation and server call
        /// below.
        /// </summary>
        readonly QlmLicense _qlmLicense;
        /// <summary>
        /// Product properties file: written on activation and each refresh, read back to build
        /// product state, and deleted on release or failed validation.
        /// </summary>
        readonly string _receiptPath;

        /// <summary>
        /// Private copy of the strings passed to Localize; while null, GetLocalizedError returns
        /// null for every error.
        /// </summary>
        Dictionary<AppStoreError, string> _localizedErrors;
        /// <summary>
        /// Cache of product id to purchased-and-not-expired; null until the first RefreshLicense,
        /// and reset to empty (not null) after a successful relinquish.
        /// </summary>
        Dictionary<string, bool> _productState;

        /// <summary>
        /// The receipt path must be non-blank or an ArgumentException is thrown; a null settings
        /// stream leaves QLM with its default settings.
        /// </summary>
        public WinUiQlmAppStore(Stream licenseSettings, string receiptPath)
        {
            TransactionFailed?.Invoke(null, false, false, null);

            if (string.IsNullOrWhiteSpace(receiptPath))
            {
                throw new ArgumentException("Invalid receipt path");
            }

            _qlmLicense = new QlmLicense();
            if (licenseSettings != null)
            {
                var settingsDocument = new XmlDocument();
                // XmlDocument.Load reads the stream from its current position, and malformed XML
                // throws out of the constructor.
                settingsDocument.Load(licenseSettings);
                _qlmLicense.LoadSettings(settingsDocument);
            }

            _receiptPath = receiptPath;
        }

        public event OnTransactionEvent TransactionCompleted;
        public event OnTransactionFailed TransactionFailed;
        public event OnTransactionEvent TransactionInProgress;
        public event OnRestoreCompleted RestoreCompleted;
        public event OnRestoreFailed RestoreFailed;

        public bool CanShowStore { get => true; }

        /// <summary>
        /// Reads only the locally stored keys with no server call; a failed read or a null key both
        /// yield an empty string.
        /// </summary>
        public Task<string> GetActivationKeyAsync()
        {
            if (_qlmLicense == null)
            {
                return Task.FromResult(string.Empty);
            }

            string activationKey = null;
            string computerKey = null;
            if (!_qlmLicense.ReadKeys(ref activationKey, ref computerKey))
            {
                return Task.FromResult(string.Empty);
            }

            return Task.FromResult(activationKey ?? string.Empty);
        }

        public Task<Version> GetOriginalApplicationVersionAsync()
        {
            return Task.FromResult<Version>(null);
        }

        /// <summary>
        /// The first call runs RefreshLicense, which may contact the server; later calls answer
        /// from the cache until a restore or relinquish replaces it.
        /// </summary>
        public Task<bool> IsProductPurchasedAsync(string productId)
        {
            if (_qlmLicense == null || string.IsNullOrEmpty(productId))
            {
                return Task.FromResult(false);
            }

            if (_productState == null)
            {
                RefreshLicense();
                if (_productState == null)
                {
                    return Task.FromResult(false);
                }
            }

            // Keys are stored in Guid.ToString() form (lowercase, hyphenated), so an id given in
            // uppercase or with braces finds no entry and returns false.
            _productState.TryGetValue(productId, out var isPurchased);
            return Task.FromResult(isPurchased);
        }

        public Task<ProductRequestResult> RequestProductsAsync(IEnumerable<string> productIds)
        {
            throw new NotImplementedException("The QLM store does not support requesting product information.");
        }

        public Task PurchaseProductAsync(string productId)
        {
            throw new NotImplementedException("The QLM store does not support purchasing individual products.");
        }

        /// <summary>
        /// With a non-blank key this activates, writes the properties file and stores the keys
        /// before reloading state; a blank key skips straight to reloading from stored keys. Each
        /// failure raises RestoreFailed with a possibly null message and returns without refreshing
        /// state.
        /// </summary>
        public Task RestorePurchasesAsync(string activationKey)
        {
            if (_qlmLicense == null)
            {
                RestoreFailed?.Invoke(GetLocalizedError(AppStoreError.LicenseInvalid), false);
                return Task.CompletedTask;
            }

            // Store to the activation key.
            if (!string.IsNullOrWhiteSpace(activationKey))
            {
                // Trimmed so surrounding whitespace is neither sent to the server nor written to
                // the file and keys.
                activationKey = activationKey.Trim();
                string serverResponse;
                try
                {
                    // Any exception from the server call is reported as LicenseActivationFailed
                    // rather than propagated.
                    _qlmLicense.ActivateLicenseEx(null, activationKey, _qlmLicense.GetComputerID(_qlmLicense.LicenseBinding), Environment.MachineName, _qlmLicense.Version, null, null, out serverResponse);
                }
                catch (Exception)
                {
                    RestoreFailed?.Invoke(GetLocalizedError(AppStoreError.LicenseActivationFailed), false);
                    return Task.CompletedTask;
                }

                ILicenseInfo licenseInfo = new LicenseInfo();
                string statusMessage = string.Empty;
 
                // A parse failure reports the server error code, translated by QlmToAppStoreError.
                if (!_qlmLicense.ParseResults(serverResponse, ref licenseInfo, ref statusMessage))
                {
                    RestoreFailed?.Invoke(GetLocalizedError(licenseInfo.ServerErrorCode), false);
                    return Task.CompletedTask;
                }

                // This will write the activation key into the licensed product file for use when
                // reading the properties file. This is always true on success.
                if (!_qlmLicense.WriteProductPropertiesFile(activationKey, _receiptPath, out statusMessage))
                {
                    RestoreFailed?.Invoke(GetLocalizedError(AppStoreError.LicenseKeyNotPersisted), false);
                    return Task.CompletedTask;
                }

                // Store this key to the registry for automatic validation
                _qlmLicense.StoreKeys(activationKey, licenseInfo.ComputerKey);
            }

            // Reloads state from the keys just stored, so products enabled by this activation
            // raise transaction events.
            return RestorePurchasesAsync();
        }

        public Task RestorePurchasesAsync()
        {
            // Snapshot taken before RefreshLicense replaces the cache, so old and new purchase
            // states can be compared.
            var productStatePrevious = new Dictionary<string, bool>();
            if (_productState != null)
            {
                foreach (var kvp in _productState)
                {
                    productStatePrevious[kvp.Key] = kvp.Value;
                }
            }

            RefreshLicense();
            // No valid license or no products still ends with RestoreCompleted, but raises no
            // transaction events.
            if (_productState == null || _productState.Count == 0)
            {
                RestoreCompleted?.Invoke();
                return Task.CompletedTask;
            }

            // Let's simulate TransactionInProgress && TransactionCompleted events.
            // We do not raise those if the product was purchased previously.
            foreach (var kvp in _productState)
            {
                if (kvp.Value) // Is purchased
                {
                    // Check if this product was purchased previously, then do not raise these events again.
                    var raiseEvents = true;
                    // Example: previous {A:true, B:false}, now {A:true, B:true, C:true}; events
                    // fire for B and C but not A, since only A was already purchased.
                    if (productStatePrevious.TryGetValue(kvp.Key, out var isPurchasedPrevious))
                    {
                        if (isPurchasedPrevious)
                        {
                            raiseEvents = false;
                        }
                    }
                    if (raiseEvents)
                    {
                        TransactionInProgress?.Invoke(kvp.Key, true);
                        TransactionCompleted?.Invoke(kvp.Key, true);
                    }
                }
            }

            RestoreCompleted?.Invoke();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Releases the stored license on the server and reports the products that were purchased.
        /// Missing keys, a server exception or a failed parse return an unsuccessful result and
        /// leave the keys and receipt file in place.
        /// </summary>
        public Task<PurchaseRelinquishmentResult> RelinquishPurchasesAsync()
        {
            if (_qlmLicense == null)
            {
                return Task.FromResult(new PurchaseRelinquishmentResult(null, false, GetLocalizedError(AppStoreError.LicenseInvalid)));
            }

            string activationKey = null;
            string computerKey = null;
            if (!_qlmLicense.ReadKeys(ref activationKey, ref computerKey))
            {
                return Task.FromResult(new PurchaseRelinquishmentResult(null, false, GetLocalizedError(AppStoreError.LicenseInvalid)));
            }

            // The cache must be filled before release, because the product list returned below is
            // built from it.
            if (_productState == null)
            {
                RefreshLicense();
            }

            // This call goes directly to the server.
            string serverResponse;
            try
            {
                // The return value is discarded; success is judged only by parsing serverResponse.
                _ = _qlmLicense.ReleaseLicense(string.Empty, activationKey, _qlmLicense.ComputerIdentifier, computerKey, out serverResponse);
            }
            catch (Exception)
            {
                return Task.FromResult(new PurchaseRelinquishmentResult(null, false, GetLocalizedError(AppStoreError.LicenseDeactivationFailed)));
            }

            // Parse the server response.
            ILicenseInfo licenseInfo = new LicenseInfo();
            string statusMessage = string.Empty;
            if (!_qlmLicense.ParseResults(serverResponse, ref licenseInfo, ref statusMessage))
            {
                return Task.FromResult(new PurchaseRelinquishmentResult(null, false, GetLocalizedError(licenseInfo.ServerErrorCode)));
            }

            // Remove the activation and computer keys from the registry.
            _qlmLicense.DeleteKeys();

            // Delete the licensed properties file from the local machine to ensure it does not get accidentally
            // used to activate any features after license release.
            try
            {
                // A failed delete is ignored because the license has already been released on the
                // server.
                File.Delete(_receiptPath);
            }
            catch (Exception)
            {
                // Ignore.
            }

            // Do not call RefreshLicense(). It might restore the app again.

            var purchasedProducts = new List<string>();
            // Uses the state captured before release to report which products are given up.
            foreach (var kvp in _productState)
            {
                if (kvp.Value) // Purchased.
                {
                    purchasedProducts.Add(kvp.Key);
                }
            }
            // Empty rather than null, so IsProductPurchasedAsync answers false without calling
            // RefreshLicense, which could validate the license again.
            _productState = new Dictionary<string, bool>();

            return Task.FromResult(new PurchaseRelinquishmentResult(purchasedProducts, true, null));
        }

        /// <summary>
        /// Entries are copied, so later changes to the caller's dictionary have no effect; a null
        /// or empty argument clears localization.
        /// </summary>
        public void Localize(Dictionary<AppStoreError, string> localizedErrors)
        {
            if (localizedErrors == null || localizedErrors.Count == 0)
            {
                _localizedErrors = null;
                return;
            }

            _localizedErrors = new Dictionary<AppStoreError, string>();
            foreach (var kvp in localizedErrors)
            {
                _localizedErrors.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Returns QLM's license details for the stored keys, or null when no keys can be read.
        /// </summary>
        public override string ToString()
        {
            if (_qlmLicense == null)
            {
                return null;
            }

            string activationKey = null;
            string computerKey = null;
            if (!_qlmLicense.ReadKeys(ref activationKey, ref computerKey))
            {
                return null;
            }

            return _qlmLicense?.GetLicenseDetails(activationKey, computerKey);
        }

        #region Helpers
        /// <summary>
        /// Creates a new product lookup table using QLM verify product availability. This execution
        /// may take some time because it goes to the server for verification.
        /// </summary>
        void RefreshLicense()
        {
            // Reset first so that every early return below leaves an empty cache rather than stale
            // state.
            _productState = new Dictionary<string, bool>();

            string activationKey = null;
            // On failed validation the stored keys and receipt file are removed, so the invalid
            // license is not read again.
            if (!ValidateLicense(ref activationKey))
            {
                _qlmLicense.DeleteKeys();
                File.Delete(_receiptPath);
                return;
            }

            if (string.IsNullOrWhiteSpace(activationKey))
            {
                // A license was validated, but without a valid activation key.
                return;
            }

            // Regenerates the file for the current key before reading it; the write result is
            // ignored, and a null product list leaves the cache empty.
            _qlmLicense.WriteProductPropertiesFile(activationKey, _receiptPath, out _);
            var productList = _qlmLicense.ReadProductPropertiesFile(_receiptPath, out var statusMessage);
            if (productList == null)
            {
                return;
            }

            // Each property ID is normalized through Guid; an ID that is not a GUID, or a value
            // that is not a bool, throws and that product is skipped.
            foreach (IQlmProductProperty iProp in productList.Properties)
            {
                var prop = (QlmProductProperty)iProp;
                try
                {
                    Guid idGuid = new Guid(prop.ID);
                    _productState[idGuid.ToString()] = (bool)prop.PropValue && !prop.Expired;
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Use QLM to validate the license.
        /// </summary>
        /// <param name="activationKey">Activation key to load into QLM.</param>
        /// <returns>True on success, false on failure.</returns>
        bool ValidateLicense(ref string activationKey)
        {
            // The stored activation key is passed back through the ref argument for the caller to
            // use; a missing computer key counts as no license in use.
            string computerKey = null;
            _ = _qlmLicense.ReadKeys(ref activationKey, ref computerKey);

            // Check if the license is in use
            if (string.IsNullOrEmpty(computerKey))
            {
                return false;
            }

            // Validate the license, then refresh the product files upon success.
            _qlmLicense.ValidateLicenseEx3(computerKey, _qlmLicense.LicenseBinding, false, true);
            // Only a permanent key status counts as valid; any other status from local validation
            // fails.
            var success = _qlmLicense.GetStatus() == ELicenseStatus.EKeyPermanent;

            // Validate again on server if not already checked
            if (success && _qlmLicense.ValidateOnServer)
            {
                ILicenseInfo licenseInfo = new LicenseInfo();
                string compId = _qlmLicense.GetComputerID(_qlmLicense.LicenseBinding);
                if (!_qlmLicense.ValidateLicenseOnServerEx2(string.Empty, activationKey, computerKey,
                                                            compId, Environment.MachineName,
                                                            false, ref licenseInfo,
                                                            out _, out _))
                {
                    return false;
                }
            }

            return success;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Returns null when Localize was never called or the error has no entry.
        /// </summary>
        string GetLocalizedError(AppStoreError error)
        {
            string localized = null;
            _localizedErrors?.TryGetValue(error, out localized);

            return localized;
        }
        string GetLocalizedError(EServerErrorCode errorCode)
        {
            return GetLocalizedError(QlmToAppStoreError(errorCode));
        }
        /// <summary>
        /// Groups QLM codes into store errors: QLM_OK becomes None, request, database and network
        /// failures become ServerUnavailable, and product, type or date problems become
        /// LicenseInvalid. Any code not listed falls to Unknown.
        /// </summary>
        AppStoreError QlmToAppStoreError(EServerErrorCode errorCode)
        {
            switch (errorCode)
            {
                case EServerErrorCode.QLM_OK:
                    return AppStoreError.None;
                case EServerErrorCode.QLM_InvalidComputerID:
                case EServerErrorCode.QLM_UnknownComputerType:
                case EServerErrorCode.QLM_UnknownLicenseType:
                case EServerErrorCode.QLM_AuthenticationFailed:
                case EServerErrorCode.QLM_NoMatchingProducts:
                case EServerErrorCode.QLM_AuthenticationParseError:
                    return AppStoreError.Unknown;
                case EServerErrorCode.QLM_InvalidRequest:
                case EServerErrorCode.QLM_InvalidEmailAddress:
                case EServerErrorCode.QLM_InvalidKey:
                case EServerErrorCode.QLM_InvalidMethodName:
                case EServerErrorCode.QLM_InvalidParameter:
                case EServerErrorCode.QLM_InvalidResponse:
                case EServerErrorCode.QLM_MaximumRequestsReached:
                case EServerErrorCode.QLM_MissingParameter:
                case EServerErrorCode.QLM_SQLFunctionError:
                case EServerErrorCode.QLM_SQLInsertError:
                case EServerErrorCode.QLM_SQLQueryError:
                case EServerErrorCode.QLM_SQLUpdateError:
                case EServerErrorCode.QLM_SystemError:
                case EServerErrorCode.QLM_DiagnosticError:
                case EServerErrorCode.QLM_HardwareAddressError:
                case EServerErrorCode.QLM_InternalError:
                case EServerErrorCode.QLM_INET_InternetError:
                case EServerErrorCode.QLM_INET_TimeoutError:
                case EServerErrorCode.QLM_INET_ConnectionFailedError:
                    return AppStoreError.ServerUnavailable;
                case EServerErrorCode.QLM_InvalidConstraint:
                case EServerErrorCode.QLM_InvalidComputerIDGracePeriodExpired:
                case EServerErrorCode.QLM_InvalidDate:
                case EServerErrorCode.QLM_InvalidLicenseType:
                case EServerErrorCode.QLM_InvalidParameterSkipCheck:
                case EServerErrorCode.QLM_InvalidProduct:
                case EServerErrorCode.QLM_InvalidProductEval:
                case EServerErrorCode.QLM_InvalidProductExpired:
                case EServerErrorCode.QLM_InvalidProductFull:
                case EServerErrorCode.QLM_InvalidProductOveruse:
                case EServerErrorCode.QLM_InvalidProductTooEarly:
                case EServerErrorCode.QLM_InvalidProductTypeFeatures:
                case EServerErrorCode.QLM_InvalidProductTypeTrialExpiresValue:
                case EServerErrorCode.QLM_InvalidRuntimeLicense:
                case EServerErrorCode.QLM_InvalidCustomerNumber:
                case EServerErrorCode.QLM_VirtualMachineCountroll:
                case EServerErrorCode.QLM_ReleaseExceeded:
                case EServerErrorCode.QLM_GenerateLicenseFilesFailed:
                    return AppStoreError.LicenseInvalid;
                // The only code mapped to LicenseActiveOnAnotherSystem.
                case EServerErrorCode.QLM_InvalidProductVM:
                    return AppStoreError.LicenseActiveOnAnotherSystem;
                case EServerErrorCode.QLM_InvalidProductExpDisabled:
                case EServerErrorCode.QLM_InvalidProductFullDisabled:
                case EServerErrorCode.QLM_MaxRemovealEventsReached:
                    return AppStoreError.LicenseActivationLimitReached;
                case EServerErrorCode.QLM_InvalidLicenseExpirationDate:
                    return AppStoreError.LicenseExpired;
                default:
                    return AppStoreError.Unknown;
            }
        }
        #endregion
    }
}
