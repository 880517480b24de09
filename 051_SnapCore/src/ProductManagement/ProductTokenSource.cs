/*
 * Keeps a device-local cache of product tokens from a token server as a receipt, stored in a file
 * in scrambled form and reloaded when the object is built. The timer started in the constructor
 * and RefreshProductClaimsAsync drive refreshes. A refresh gathers perpetual tokens and, for a
 * logged-in user, that user's tokens, keeps one claimed token per feature for this device, saves
 * the result and raises enable and disable events for the differences. A connected hardware
 * accessory only re-attaches the device. When the server cannot be reached, a cached receipt is
 * used until it expires, and after that only perpetual tokens survive.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// Common device locking use case
    /// </summary>
    /// <remarks>
    /// Local device caches claims into a "receipt". On expiration of cached claims:
    /// (0) No network connection:  Keep only perpetual tokens
    /// (1) With network connection:
    /// - Remove all tokens
    /// - Add perpetual tokens
    /// - If user logged in, add tokens for this user
    /// Constructor: Load the cached receipt
    /// </remarks>
    public abstract class ProductTokenSource : IProductSource, IDisposable
    {
        private readonly ILogger _logger;
        private readonly string _applicationName;

        private readonly string _deviceId;
        private readonly string _deviceName;
        private readonly string _deviceType;
        private readonly IFileStore _fileSystem;
        private readonly IHardwareAccessoryService _hardwareAccessoryService;
        private readonly IProductTokenServer _productTokenServer;
        private readonly string _receiptPath;
        /// <summary>
        /// Calls OnTimerTick every _refreshProductClaimsInterval. It is stopped and restarted when
        /// the interval changes and around each manual refresh.
        /// </summary>
        private readonly UITimer _updateTimer;

        private int _refreshProductClaimsInterval = 28800000; // 8 hours
        /// <summary>
        /// Null when no valid receipt is held; otherwise it is replaced as a whole and never edited
        /// in place.
        /// </summary>
        private Receipt _receipt;


        /// <summary>
        /// Products that are associated with this token source.
        /// </summary>
        public abstract IEnumerable<string> ProductIdentifiers { get; }

        protected ProductTokenSource(ILogger logger, IProductTokenServer productTokenServer, IHardwareAccessoryService hardwareAccessoryService, string receiptPath, string deviceId, string applicationName, string deviceType, string deviceName)
        {
            _logger = logger;
            _fileSystem = CoreIoc.Provider.Resolve<IFileStore>();
            _productTokenServer = productTokenServer;
            _hardwareAccessoryService = hardwareAccessoryService;
            _receiptPath = receiptPath;
            _deviceId = deviceId;
            _applicationName = applicationName;
            _deviceType = deviceType;
            _deviceName = deviceName;
            // Loaded before the timer starts, so GetProductInfoAsync can answer from the cached
            // file at once. __InternalUseShortOfflineExpirationInterval is still false here, so
            // the 30-day limit applies, and an unreadable or expired file is deleted.
            _receipt = LoadReceipt();

            var dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            _updateTimer = new UITimer(dispatcher);
            _updateTimer.Start(_refreshProductClaimsInterval, () => OnTimerTick()); // update every 8 hours

            // Without an accessory service, the device is attached only during explicit refreshes.
            if (_hardwareAccessoryService == null)
                return;

            _hardwareAccessoryService.HardwareAccessoryConnected += OnHardwareAccessoryConnected;
        }

        /// <summary>
        /// FOR INTERNAL USE ONLY!
        /// </summary>
        /// <remarks>
        /// Interval between refresh attempts. Changing this will cancel any refresh attempts that are currently in effect. Note: If there already is a receipt, changing this interval
        /// will not destroy the receipt.
        /// </remarks>
        public int __InternalRefreshProductClaimsInterval
        {
            get => _refreshProductClaimsInterval;
            set
            {
                // Restarting the timer makes the new interval count from now.
                _updateTimer.Stop();
                _refreshProductClaimsInterval = value;
                _updateTimer.Start(_refreshProductClaimsInterval, () => OnTimerTick());
            }

        }
        /// <summary>
        /// FOR INTERNAL USE ONLY!
        /// </summary>
        public bool __InternalUseShortOfflineExpirationInterval { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event OnProductStateChanged ProductEnabled;

        public event OnProductStateChanged ProductDisabled;

        /// <summary>
        /// Enabled means the receipt holds a token for the id. The source is always QuadaDor, the
        /// lowest priority in ProductManager.
        /// </summary>
        public Task<ProductInfo> GetProductInfoAsync(string productId)
        {
            var token = _receipt?.FindToken(productId);
            return Task.FromResult(new ProductInfo(productId, token != null, ProductSource.QuadaDor));
        }

        public override string ToString()
        {
            // The first line holds the device details, followed by the receipt as indented JSON.
            // If serialization throws, null is returned, and DumpProductSources then leaves out
            // the additional information section.
            var result = "DeviceId=" + _deviceId + ", ApplicationName=" + _applicationName + ", DeviceType=" + _deviceType + ", DeviceName=" + _deviceName + "\n";

            if (_receipt == null)
                return result;

            try
            {
                return result + JsonConvert.SerializeObject(_receipt, Formatting.Indented);
            }
            catch (Exception)
            {
            }
            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            _updateTimer?.Dispose();

            if (_hardwareAccessoryService == null)
                return;

            _hardwareAccessoryService.HardwareAccessoryConnected -= OnHardwareAccessoryConnected;
        }

        /// <summary>
        /// The timer is stopped while the device is attached and the claims refreshed, so a tick
        /// cannot start a second refresh alongside this one. It is then restarted, so the next tick
        /// is a full interval away.
        /// </summary>
        public async Task RefreshProductClaimsAsync(CancellationToken ct = default(CancellationToken))
        {
            _updateTimer.Stop();
            await AttachDeviceAsync(ct);
            await InternalRefreshProductClaims(ct);
            _updateTimer.Start(_refreshProductClaimsInterval, () => OnTimerTick());
        }

        /// <summary>
        /// Deletes the cached file and reports the feature of every held token as disabled. A later
        /// refresh can rebuild the receipt from the server.
        /// </summary>
        public void DestroyReceipt()
        {
            if (_receipt == null)
                return;

            _logger.LogInformation("Destroying receipt");

            var invokeDisabled = ProductDisabled;

            var disabledTokens = _receipt.Tokens.Values.ToList();
            _receipt = null;

            if (_fileSystem.Exists(_receiptPath))
                _fileSystem.DeleteFile(_receiptPath);

            if (invokeDisabled == null)
                return;

            foreach (var disabledToken in disabledTokens)
                invokeDisabled(new ProductInfo(disabledToken.Feature, false, ProductSource.QuadaDor));
        }

        /// <summary>
        /// Lets a subclass refuse to claim a token that this device has not claimed yet; by default
        /// every token is accepted.
        /// </summary>
        protected virtual Task<bool> CanClaimToken(ProductToken token)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Timer callback; the timer does not wait for the refresh to finish.
        /// </summary>
        private async void OnTimerTick()
        {
            await InternalRefreshProductClaims();
        }

        private void OnHardwareAccessoryConnected(HardwareAccessoryInfo hardwareAccessoryInfo)
        {
            AttachDeviceAsync().FireAndForget(_logger);
        }

        /// <summary>
        /// Reports this device and any connected accessories to the token server. Every failure is
        /// swallowed, so a refresh goes ahead even when attaching fails.
        /// </summary>
        private async Task AttachDeviceAsync(CancellationToken ct = default(CancellationToken))
        {
            try
            {
                var hardwareAccessories = _hardwareAccessoryService?.ConnectedHardwareAccessories;
                await _productTokenServer.AttachDeviceAsync(_applicationName, _deviceId, "", _deviceType, _deviceName, hardwareAccessories, ct);
            }
            catch (Exception e)
            {
                // It is not a big deal if we can't attach a device. It is important that we are able to detach a device.
            }
        }

        private async Task InternalRefreshProductClaims(CancellationToken ct = default(CancellationToken))
        {

            // Generate Receipt:
            // (0) No network connection:  
            //  - Return existing receipt -- possibly null
            // (1) With network connection: 
            //  - Load claims (Authorized for this device + Transient for each user)
            //  - Update Receipt
            var generatedReceipt = await GenerateReceipt(ct);
            // Null means no token list came back: the perpetual request failed, and user tokens
            // were either not requested or failed as well.
            if (generatedReceipt == null)
            {
                _logger.LogInformation("GenerateReceipt returned null");
                if (_receipt == null)
                    return; // Nothing more to do

                // Use the cached receipt if it is still valid
                if (!IsExpired(_receipt, __InternalUseShortOfflineExpirationInterval))
                {
                    _logger.LogInformation("Using offline receipt that is still valid.");
                    return;
                }

                // Remove Device tokens
                _logger.LogInformation("Offline receipt has expired.");
                // After expiry only perpetual tokens are carried over, stamped with a new creation
                // time, so they last another full period. With no perpetual tokens,
                // generatedReceipt stays null and the receipt is dropped.
                var tokens = new Dictionary<string, ProductToken>();
                foreach (var kvp in _receipt.Tokens)
                    if (kvp.Value.Type == TokenType.Perpetual)
                        tokens.Add(kvp.Key, kvp.Value);

                if (tokens.Count > 0)
                    generatedReceipt = new Receipt(_deviceId, DateTime.UtcNow, tokens);
            }

            var disabledProducts = new List<ProductToken>();
            if (_receipt != null)
            {
                foreach (var product in _receipt.Tokens.Values)
                {
                    // Features missing from the new receipt, or all of them when it is null,
                    // become disabled.
                    if (generatedReceipt?.FindToken(product.Feature) == null)
                        disabledProducts.Add(product);
                }
            }
            var changedProducts = new List<ProductToken>();
            if (generatedReceipt != null)
            {
                foreach (var product in generatedReceipt.Tokens.Values)
                {
                    // A token counts as changed when its feature is new or its expiration date has
                    // moved, so a renewal that extends the date raises ProductEnabled again.
                    var existing = _receipt?.FindToken(product.Feature);
                    if (existing != null)
                    {
                        var newExpTime = product.ExpirationDate;
                        if (newExpTime.CompareTo(existing.ExpirationDate) == 0)
                            continue; // Expire date is not changed.
                    }
                        changedProducts.Add(product);
                }
            }

            // The receipt is saved on every pass that produced one, even when no event follows. A
            // null receipt leaves any existing file on disk, where LoadReceipt's expiry check
            // deals with it.
            _receipt = generatedReceipt;
            if (_receipt != null)
                SaveReceipt(_receipt);

            if (disabledProducts.Count == 0 && changedProducts.Count == 0)
                return; // nothing changed

            // Events are raised after the state and the file have been updated, with disabled
            // events first.
            var invokeDisabled = ProductDisabled;
            if (invokeDisabled != null && disabledProducts.Count > 0)
            {
                foreach (var product in disabledProducts)
                    invokeDisabled(new ProductInfo(product.Feature, false, ProductSource.QuadaDor));
            }

            var invokeEnabled = ProductEnabled;
            if (invokeEnabled != null && changedProducts.Count > 0)
            {
                foreach (var product in changedProducts)
                    invokeEnabled(new ProductInfo(product.Feature, true, ProductSource.QuadaDor));
            }
        }

        /// <summary>
        /// The two token requests fail independently, and each failure leaves its list null. Null
        /// is returned only when both lists are null, so a reachable server that returns empty
        /// lists still produces an empty receipt.
        /// </summary>
        private async Task<Receipt> GenerateReceipt(CancellationToken ct = default(CancellationToken))
        {
            IReadOnlyList<ProductToken> perpetualTokens = null;
            try
            {
                perpetualTokens = await _productTokenServer.GetPerpetualProductTokensAsync(_applicationName, _deviceId, ct);
            }
            catch (Exception)
            {
                perpetualTokens = null;
            }

            IReadOnlyList<ProductToken> userTokens = null;
            try
            {
                var userService = CoreIoc.Provider.Resolve<IUserService>();
                if (userService.CurrentUser.IsLoggedIn)
                    userTokens = await _productTokenServer.GetProductTokensAsync(_applicationName, _deviceId, ct);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Logged in but could not retrieve tokens.");
                userTokens = null;
            }

            if (userTokens == null && perpetualTokens == null)
                return null;


            var candidates = new List<ProductToken>();
            if (perpetualTokens != null)
                candidates.AddRange(perpetualTokens);

            if (userTokens != null)
                candidates.AddRange(userTokens);

            // remove duplicates
            candidates = candidates.Distinct().ToList();

            // Duplicates have already been removed through ProductToken equality. The remaining
            // tokens are grouped by feature, so each product id can have several candidate
            // versions.
            var newTokens = new Dictionary<string, List<ProductToken>>();
            foreach (var token in candidates)
            {
                // A token whose expiration date has already passed is dropped before grouping.
                if (token.ExpirationDate < DateTime.UtcNow)
                    continue; // expired

                newTokens.TryGetValue(token.Feature, out var versions);
                if (versions == null)
                {
                    versions = new List<ProductToken>();
                    newTokens.Add(token.Feature, versions);
                }
                versions.Add(token);
            }

            var receiptTokens = new Dictionary<string, ProductToken>();

            foreach (var tokenGroup in newTokens)
            {
                // Find all the versions(aka variant) of a given feature (product id)
                var versions = tokenGroup.Value;
                // Versions are tried in the order CompareClaimPriority gives. The feature's entry
                // is the first version already claimed by this device, or else the first one that
                // CanClaimToken accepts and the server claim succeeds for.
                versions.Sort(ProductToken.CompareClaimPriority);

                // Take the first one that belongs to us, if any.

                foreach (var token in versions)
                {
                    // A token already claimed by this device is taken without any server call.
                    var claimed = _deviceId.Equals(token.ClaimedBySerialNumber, StringComparison.Ordinal);
                    if (claimed)
                    {
                        receiptTokens[tokenGroup.Key] = token;
                        break;
                    }

                    try
                    {
                        var claimable = await CanClaimToken(token);
                        if (claimable)
                        {
                            // If this call or CanClaimToken throws, the catch moves on to the next
                            // version. A feature with no claimable version is left out of the
                            // receipt.
                            await _productTokenServer.ClaimProductTokenAsync(_applicationName, token.TokenId, _deviceId, ct);
                            receiptTokens[tokenGroup.Key] = token;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Whatever went wrong - it is not a big deal. We can still proceed with the claims that we already have.
                    }
                }
            }
            // The creation time set here is what IsExpired measures from.
            return new Receipt(_deviceId, DateTime.UtcNow, receiptTokens);
        }

        /// <summary>
        /// Reads the whole file, passes it through Utils.UnScramble, decodes the bytes as UTF-8 and
        /// deserializes the JSON. A null unscramble result, empty text, invalid JSON, a null
        /// receipt or an expired receipt each delete the file and return null.
        /// </summary>
        private Receipt LoadReceipt()
        {
            if (!_fileSystem.Exists(_receiptPath))
            {
                return null;
            }

            string str = null;
            using (var scrambledStream = _fileSystem.OpenRead(_receiptPath))
            {
                if (scrambledStream != null)
                {
                    var numBytesToRead = (int)scrambledStream.Length;
                    var scrambledBytes = new byte[numBytesToRead];
                    var byteOffset = 0;

                    // Read can return fewer bytes than requested, so the loop runs until the full
                    // length is read or the stream ends early.
                    while (numBytesToRead > 0)
                    {
                        var len = scrambledStream.Read(scrambledBytes, byteOffset, numBytesToRead);
                        if (len == 0)
                            break;
                        byteOffset += len;
                        numBytesToRead -= len;
                    }

                    var bytes = Utils.UnScramble(scrambledBytes);
                    if (bytes == null)
                    {
                        _fileSystem.DeleteFile(_receiptPath);
                        return null;
                    }

                    str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                }
            }

            if (string.IsNullOrEmpty(str))
            {
                _fileSystem.DeleteFile(_receiptPath);
                return null;
            }

            Receipt receipt = null;
            try
            {
                // Json.NET builds the object through Receipt's marked constructor, matching its
                // parameters to the serialized property names.
                receipt = JsonConvert.DeserializeObject<Receipt>(str);
            }
            catch (Exception)
            {
                _fileSystem.DeleteFile(_receiptPath);
                return null;
            }
            if (receipt == null)
            {
                _fileSystem.DeleteFile(_receiptPath);
                return null;
            }

            if (IsExpired(receipt, __InternalUseShortOfflineExpirationInterval))
            {
                _fileSystem.DeleteFile(_receiptPath);
                return null;
            }

            return receipt;
        }

        /// <summary>
        /// Serializes to JSON, scrambles the UTF-8 bytes and replaces any existing file. It returns
        /// false, leaving the old file in place, when serialization throws or scrambling returns
        /// null.
        /// </summary>
        private bool SaveReceipt(Receipt receipt)
        {
            if (receipt == null)
                return false; // Bail: No receipt to save.
            
            _logger.LogInformation("Saving receipt");

            string str;
            try
            {
                str = JsonConvert.SerializeObject(receipt);
            }
            catch (Exception)
            {
                return false;
            }

            var scrambledBytes = Utils.Scramble(Encoding.UTF8.GetBytes(str));
            if (scrambledBytes == null)
                return false;

            if (_fileSystem.Exists(_receiptPath))
                _fileSystem.DeleteFile(_receiptPath);

            using (var scrambledStream = _fileSystem.OpenWrite(_receiptPath))
            {
                scrambledStream?.Write(scrambledBytes, 0, scrambledBytes.Length);
            }

            return true;
        }

        /// <summary>
        /// A null receipt counts as expired. Example: a receipt created at 10:00 with the short
        /// flag expires at 10:05, and the instant 10:05 itself already counts as expired.
        /// </summary>
        private static bool IsExpired(Receipt receipt, bool useShortExpirationInterval)
        {
            if (receipt == null)
                return true;

            var timeOut = useShortExpirationInterval ? receipt.CreationDateTime.AddMinutes(5) : receipt.CreationDateTime.AddDays(30);
            return DateTime.UtcNow >= timeOut;
        }


        /// <summary>
        /// Serialized form of the cache: the device id, the creation time used for expiry, and one
        /// token per feature keyed by the feature name.
        /// </summary>
        private class Receipt
        {
            [JsonConstructor]
            public Receipt(string deviceId, DateTime creationDateTime, Dictionary<string, ProductToken> tokens)
            {
                DeviceId = deviceId;
                Tokens = tokens;
                CreationDateTime = creationDateTime;
            }

            public string DeviceId { get; }

            public Dictionary<string, ProductToken> Tokens { get; }

            public DateTime CreationDateTime { get; }

            public ProductToken FindToken(string feature)
            {
                Tokens.TryGetValue(feature, out var token);
                return token;
            }
        }
    }
}
