/*
 * Works out which locale-bound products are licensed on this device and answers license queries
 * from an encrypted receipt file in the user data folder. The constructor collects device and app
 * facts, subscribes to app store transactions and starts building the receipt in the background.
 * On first start the receipt is either loaded from disk or generated from the system locale, the
 * hardware, purchases and the iOS app flavour, and then saved. Queries, transaction handling and
 * initialization all go through DoLockedOperation on one single-slot semaphore and share the
 * cached _receipt. A later purchase of the bundled speech product can switch Metacom on and raise
 * ProductEnabled.
 */
#region Using Directives


using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.IO;
using Snap.Core.Utilities;
using Briteza.Device;


#endregion


namespace Snap.Core.ProductManagement.Snap {

    public class SnapLocaleProductSource : IProductSource {

        #region Public Events

        /// <summary>
        /// Raised only when a store transaction switches the Metacom license on. Generating the
        /// receipt during initialization raises nothing.
        /// </summary>
        public event OnProductStateChanged ProductEnabled;
        public event OnProductStateChanged ProductDisabled {
            add {} // we don't want consumers to be able hook into this
            remove {} // we don't want consumers to be able hook into this
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Lists every product id the helper knows, whether or not the receipt has an entry for it.
        /// </summary>
        public IEnumerable<string> ProductIdentifiers => _SnapProductHelper.GetBritezaProductIdentifiers();

        #endregion


        #region Construction

        /// <summary>
        /// Everything this source needs is resolved from CoreIoc here, so the container must be set
        /// up before the first instance is made.
        /// </summary>
        public SnapLocaleProductSource() {
            _logger = CoreIoc.Provider.Resolve<ILogger<SnapLocaleProductSource>>();
            // One slot, so at most one holder of _asyncLock at a time. Initialization, queries and
            // transaction updates all pass it to DoLockedOperation.
            _asyncLock = new SemaphoreSlim(1, 1);
            _asyncLockCts = new CancellationTokenSource();

            _appStore = CoreIoc.Provider.Resolve<IAppStore>();
            _fileSystem = CoreIoc.Provider.Resolve<IFileStore>();

            _SnapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>();
            _operatingSystem = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;

            var hardwareInfo = CoreIoc.Provider.Resolve<Briteza.HardwareInfo.IHardwareInfoProvider>().GetHardwareInfo();
            _hardwareId = hardwareInfo.HardwareIdentifier.Identifier;
            // Counts toward the Metacom license and is the whole Nuance eligibility rule on
            // Windows.
            _isBritezaHardware = hardwareInfo.IsTobiiPeltemexHardware();

            var bundleId = CoreIoc.Provider.Resolve<IApplicationInfo>().GetBundleIdentifier();
            // These static flags compare the app's bundle identifier with fixed ids. They feed the
            // iOS Nuance rule and the Metacom rule.
            _isIosFullOrFreeApp = SnapProductHelper.IsIosFreeApp || SnapProductHelper.IsIosFullApp;
            _isIosEnterpriseApp = SnapProductHelper.IsIosEnterpriseApp;

            // The same file holds either the current receipt format or the older one with a
            // locale, which LoadMetacomReceipt tells apart.
            _receiptPath = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().UserDataDir, _localeSourceReceiptFileName);

            // The handler returns early while _receipt is null, so a transaction that arrives
            // before initialization finishes changes nothing.
            _appStore.TransactionCompleted += OnAppStoreTransactionCompleted;

            // Not awaited. Exceptions from the task are handed to _logger, and until the receipt
            // is set every query reports the product as disabled.
            InitializeReceiptAsync().FireAndForget(_logger);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// The lookup runs under _asyncLock, so it shares the lock with initialization and
        /// transaction updates.
        /// </summary>
        public Task<ProductInfo> GetProductInfoAsync(string productId) {
            return _asyncLock.DoLockedOperation(async (ct) => {
                return await GetProductInfoLockedAsync(productId);
            }, _asyncLockCts.Token);
        }

        /// <summary>
        /// Returns the ids whose license value is true. The list is empty when no receipt or
        /// license table exists yet.
        /// </summary>
        public Task<List<string>> GetLocaleIncludedProductsAsync() {
            return _asyncLock.DoLockedOperation(async (ct) => {
                return await GetLocaleIncludedProductsLockedAsync();
            }, _asyncLockCts.Token);
        }

        /// <summary>
        /// Builds one line of device and app flags, then appends the receipt as indented JSON when
        /// one exists. Returns null if serialization throws.
        /// </summary>
        public override string ToString() {
            var temp = $"OS={_operatingSystem}, HardwareID={_hardwareId}, IsBritezaHardware={_isBritezaHardware}, IsIosFullOrFreeApp={_isIosFullOrFreeApp}, IsIosEnterpriseApp={_isIosEnterpriseApp}\n";
            if (_receipt == null) {
                return temp;
            }

            try {
                return temp + JsonConvert.SerializeObject(_receipt, Formatting.Indented);
            }
            catch (Exception) {
                return null;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// A missing receipt, a missing license table and an unknown id all give enabled = false,
        /// because TryGetValue leaves the bool at its default.
        /// </summary>
        private Task<ProductInfo> GetProductInfoLockedAsync(string productId) {
            if (_receipt?.Licenses == null) {
                return Task.FromResult(new ProductInfo(productId, false, ProductSource.Locale));
            }

            _receipt.Licenses.TryGetValue(productId, out bool enabled);
            return Task.FromResult(new ProductInfo(productId, enabled, ProductSource.Locale));
        }

        /// <summary>
        /// The result follows the dictionary's enumeration order and leaves out entries stored as
        /// false.
        /// </summary>
        private Task<List<string>> GetLocaleIncludedProductsLockedAsync() {
            var locales = new List<string>();
            if (_receipt?.Licenses == null || _receipt.Licenses.Count == 0) {
                return Task.FromResult(locales);
            }

            foreach (var kvp in _receipt.Licenses) {
                if (kvp.Value) {
                    locales.Add(kvp.Key);
                }
            }

            return Task.FromResult(locales);
        }

        /// <summary>
        /// Runs as fire-and-forget so the store's event is not blocked. isRestore plays no part.
        /// </summary>
        private void OnAppStoreTransactionCompleted(string productId, bool isRestore) {
            MaybeUpdateMetacomAvailabilityAsync(productId).FireAndForget(_logger);
        }

        private Task MaybeUpdateMetacomAvailabilityAsync(string enabledProductId) {
            return _asyncLock.DoLockedOperation(async (ct) => {
                await MaybeUpdateMetacomAvailabilityLockedAsync(enabledProductId);
            }, _asyncLockCts.Token);
        }

        /// <summary>
        /// Turns Metacom on only when four things hold: a receipt exists, Metacom is not already
        /// enabled, the completed product is the bundled speech product, and the system locale
        /// starts with "de". Any other case leaves the receipt untouched.
        /// </summary>
        private Task MaybeUpdateMetacomAvailabilityLockedAsync(string enabledProductId) {
            if (_receipt?.Licenses == null) {
                return Task.CompletedTask;
            }

            var productId = _SnapProductHelper.SnapProductToBritezaProductId(SnapProduct.Metacom);
            _receipt.Licenses.TryGetValue(productId, out bool isEnabled);
            if (isEnabled) {
                return Task.CompletedTask;
            }

            // string.Equals without a comparison type is ordinal and case-sensitive.
            if (!string.Equals(SnapProductHelper.BundledSpeechProductId, enabledProductId)) {
                return Task.CompletedTask;
            }

            var locale = CoreIoc.Provider.Resolve<ILocaleProvider>().SystemLocale;
            // Matches any German locale case-insensitively, for example "de", "DE" or "de-CH".
            if (!locale.StartsWith(_validMetacomLocale, StringComparison.OrdinalIgnoreCase)) {
                return Task.CompletedTask;
            }
            // The in-memory receipt is changed first and then written to disk. Subscribers hear
            // about it only after the save.
            _receipt.Licenses[productId] = true;
            SaveReceipt(_receipt);

            ProductEnabled?.Invoke(new ProductInfo(productId, true, ProductSource.Locale));
            return Task.CompletedTask;
        }

        /// <summary>
        /// If initialization throws and no receipt was assigned, an empty receipt is used instead,
        /// so later queries see a non-null table with no licenses.
        /// </summary>
        private Task InitializeReceiptAsync() {
            return _asyncLock.DoLockedOperation(async (ct) => {
                try {
                    await InitializeReceiptLockedAsync();
                }
                catch (Exception e) {
                    _logger.LogError(e, "InitializeReceiptLockedAsync failed");
                    if (_receipt == null) {
                        _receipt = new Receipt(_hardwareId, DateTime.UtcNow, new Dictionary<string, bool>());
                    }
                }
            }, _asyncLockCts.Token);
        }

        /// <summary>
        /// Chooses between keeping the loaded receipt and building a fresh one. A found old-format
        /// receipt always leads to a fresh one, and its locale is used in place of the system
        /// locale.
        /// </summary>
        private async Task InitializeReceiptLockedAsync() {
            _logger.LogInformation("Begin InitReceipt");

            Receipt receipt = null;
            bool firstRunAfterUpdate = false;
            bool createReceipt = false;

            // Returns a value only if the file parses with a non-empty Locale. A receipt written
            // by SaveReceipt has no Locale field, so it gives null here.
            var metacomReceipt = LoadMetacomReceipt();
            if (metacomReceipt != null) {
                _logger.LogInformation("has metacom receipt");
                createReceipt = true;
                firstRunAfterUpdate = true;
            }
            else {
                var loadReceiptResult = LoadReceipt();
                receipt = loadReceiptResult.Receipt;

                _logger.LogInformation($"LoadReceipt result = {loadReceiptResult.Status}");
                // Taken together, these conditions create a receipt when the file is missing
                // (NoFile) on any run, or when it is unreadable (InvalidFile or InvalidFormat) on
                // the first run. A good file is kept as is. An unreadable file on a later run
                // leaves the placeholder receipt with null licenses, so everything reads as
                // disabled.
                if (loadReceiptResult.Status != ReceiptStatus.Success || !CoreIoc.Provider.Resolve<IApplicationInfo>().IsFirstRun()) {
                    if (loadReceiptResult.Status == ReceiptStatus.NoFile && !CoreIoc.Provider.Resolve<IApplicationInfo>().IsFirstRun()) {
                        createReceipt = true;
                    }
                    else if (loadReceiptResult.Status == ReceiptStatus.NoFile || CoreIoc.Provider.Resolve<IApplicationInfo>().IsFirstRun()) {
                        createReceipt = true;
                    }
                }
            }

            if (createReceipt) {
                _logger.LogInformation("creating receipt");
                var licenses = new Dictionary<SnapProduct, bool> {
                    { SnapProduct.Metacom, false },
                    { SnapProduct.Welderia, false },
                    { SnapProduct.Nuance, false },
                };

                // This locale drives the engine mapping below. The old receipt's locale wins over
                // the system one.
                string locale;
                if (metacomReceipt != null) {
                    locale = metacomReceipt.Locale;
                }
                else {
                    locale = CoreIoc.Provider.Resolve<ILocaleProvider>().SystemLocale;
                }
                _logger.LogInformation($"systemLocale = {locale}; metacomLocale = {metacomReceipt != null}");

                // Stays "" unless the locale is German, which keeps Metacom off in the check
                // below. For example, a system locale of "de-AT" gives "de".
                var metacomLocale = "";
                if (metacomReceipt != null) {
                    metacomLocale = metacomReceipt.Locale;
                    _logger.LogInformation("metacom locale comes from metacom receipt (" + metacomLocale + ")");
                }
                else {
                    if (locale.StartsWith(_validMetacomLocale, StringComparison.OrdinalIgnoreCase)) {
                        metacomLocale = _validMetacomLocale;
                    }
                    _logger.LogInformation("metacom locale has been computed (" + metacomLocale + ")");
                }

                // Asks the store directly, because the receipt does not exist yet and cannot
                // answer this.
                bool isBundledSpeechPurchased = await _appStore.IsProductPurchasedAsync(SnapProductHelper.BundledSpeechProductId);

                // Needs at least one entitlement (bundled speech purchased, the hardware flag, or
                // the enterprise app) and a German locale. Example: the bundled speech product was
                // bought and the locale is "en-US": metacomLocale is "", so Metacom is false.
                licenses[SnapProduct.Metacom] = (isBundledSpeechPurchased || _isBritezaHardware || _isIosEnterpriseApp) && metacomLocale.StartsWith(_validMetacomLocale, StringComparison.OrdinalIgnoreCase);
                bool welderiaEnabled = false;
                // Upgrading from an old-format receipt always enables SnapProduct.Welderia.
                // Otherwise the locale's default-engine flag decides.
                if(firstRunAfterUpdate){
                    welderiaEnabled = true;
                }
                else if( GetLocaleEngineMapping(locale).enableDefaultVoiceEngine){
                    welderiaEnabled = true;
                }
                licenses[SnapProduct.Welderia] = welderiaEnabled;

                bool licensed = false;
                // Never licensed when upgrading from an old receipt. On an OS other than Windows
                // or iOS, eligibleForNuance stays false.
                if(firstRunAfterUpdate){
                    licensed = false;
                }
                else{
                    bool eligibleForNuance = false;

                    if(_operatingSystem == Briteza.Device.OperatingSystem.Windows){
                        eligibleForNuance = _isBritezaHardware;
                    }
                    else if (_operatingSystem == Briteza.Device.OperatingSystem.iOS) {
                        // On iOS, Nuance eligibility requires the full or free app. The originally
                        // installed version must also be unknown (null) or no higher than
                        // _lastConsumerIosNuanceVersion.
                        var originalAppVersion = await _appStore.GetOriginalApplicationVersionAsync();
                        eligibleForNuance = _isIosFullOrFreeApp && (originalAppVersion == null || originalAppVersion <= _lastConsumerIosNuanceVersion);
                    }

                    if(eligibleForNuance && GetLocaleEngineMapping(locale).enableNuanceEngine){
                        licensed = true;
                    }
                }
                licenses[SnapProduct.Nuance] = licensed;
                // At least one voice engine is always enabled. Example: "fr-CA" on Windows without
                // the hardware flag maps to (false, true), but the device is not eligible for
                // Nuance, so both are false and Welderia is switched on.
                if (!licenses[SnapProduct.Welderia] && !licenses[SnapProduct.Nuance]) {
                    licenses[SnapProduct.Welderia] = true;
                }

                // The receipt stores string product ids from the helper, not enum values, so
                // lookups by product id work directly.
                var britezaProductLicenses = new Dictionary<string, bool>();
                foreach (var license in licenses) {
                    britezaProductLicenses.Add(_SnapProductHelper.SnapProductToBritezaProductId(license.Key), license.Value);
                }

                receipt = new Receipt(_hardwareId, DateTime.UtcNow, britezaProductLicenses);
                // The result of SaveReceipt is not checked. A failed write still leaves the new
                // receipt in memory for this session.
                SaveReceipt(receipt);

                _logger.LogInformation($"generated receipt values: metacom = {licenses[SnapProduct.Metacom]}, welderia = {licenses[SnapProduct.Welderia]}, nuance = {licenses[SnapProduct.Nuance]}");
            }
            else {
                _logger.LogInformation("not creating receipt");
            }

            // When no receipt was created, this is either the loaded one or, for an old-format
            // file, null.
            _receipt = receipt;
            _logger.LogInformation("End InitReceipt");
        }

        /// <summary>
        /// Every failure still returns a placeholder receipt with this device's id, the current
        /// time and null licenses. Only Success carries the parsed file.
        /// </summary>
        private LoadReceiptResult LoadReceipt() {
            if (!_fileSystem.Exists(_receiptPath)) {
                return new LoadReceiptResult {
                    Status = ReceiptStatus.NoFile,
                    Receipt = new Receipt(_hardwareId, DateTime.UtcNow, null)
                };
            }
            string json = null;

            using (var stream = _fileSystem.OpenRead(_receiptPath)) {
                if (stream != null) {
                    // Read repeats until the declared length is filled or a read returns 0. This
                    // covers streams that return fewer bytes than asked for.
                    var length = (int)stream.Length;
                    var fileContents = new byte[length];
                    int offset = 0;
                    while (length > 0) {
                        int read = stream.Read(fileContents, offset, length);
                        if (read == 0) break;
                        offset += read;
                        length -= read;
                    }
                    // The file is stored scrambled. A null result from UnScramble leaves json
                    // null, which is reported as InvalidFile.
                    byte[] unscrambleData = Utils.UnScramble(fileContents);
                    if (unscrambleData != null) {
                        json = Encoding.UTF8.GetString(unscrambleData, 0, unscrambleData.Length);
                    }
                }
            }

            // An empty or unreadable payload and the JSON literal null both count as InvalidFile.
            // Only a deserializer exception gives InvalidFormat.
            if (string.IsNullOrEmpty(json)) {
                return new LoadReceiptResult {
                    Status = ReceiptStatus.InvalidFile,
                    Receipt = new Receipt(_hardwareId, DateTime.UtcNow, null)
                };
            }

            Receipt receipt;
            try {
                receipt = JsonConvert.DeserializeObject<Receipt>(json);
            }
            catch (Exception) {
                return new LoadReceiptResult {
                    Status = ReceiptStatus.InvalidFormat,
                    Receipt = new Receipt(_hardwareId, DateTime.UtcNow, null)
                };
            }

            if (receipt == null) {
                return new LoadReceiptResult {
                    Status = ReceiptStatus.InvalidFile,
                    Receipt = new Receipt(_hardwareId, DateTime.UtcNow, null)
                };
            }

            return new LoadReceiptResult {
                Status = ReceiptStatus.Success,
                Receipt = receipt
            };
        }

        /// <summary>
        /// Returns false without touching the file if serialization or scrambling fails. Otherwise
        /// the existing file is deleted and the scrambled bytes are written.
        /// </summary>
        private bool SaveReceipt(Receipt receipt) {
            if (receipt == null) {
                return false;
            }

            string json;
            try {
                json = JsonConvert.SerializeObject(receipt);
            }
            catch (Exception) {
                return false;
            }

            var scrambledData = Utils.Scramble(UTF8Encoding.UTF8.GetBytes(json));
            if (scrambledData == null) {
                return false;
            }

            if (_fileSystem.Exists(_receiptPath)) {
                _fileSystem.DeleteFile(_receiptPath);
            }

            using (var stream = _fileSystem.OpenWrite(_receiptPath)) {
                if (stream != null) {
                    stream.Write(scrambledData, 0, scrambledData.Length);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads and unscrambles the same receipt file as LoadReceipt. It returns null for a
        /// missing file, a bad payload, a parse error or a receipt without a locale.
        /// </summary>
        private MetacomReceipt LoadMetacomReceipt() {
            if (!_fileSystem.Exists(_receiptPath)) {
                return null;
            }
            string json = null;

            using (var stream = _fileSystem.OpenRead(_receiptPath)) {
                if (stream != null) {
                    var length = (int)stream.Length;
                    var fileContents = new byte[length];
                    int offset = 0;
                    while (length > 0) {
                        int read = stream.Read(fileContents, offset, length);
                        if (read == 0) break;
                        offset += read;
                        length -= read;
                    }
                    byte[] unscrambleData = Utils.UnScramble(fileContents);
                    if (unscrambleData != null) {
                        json = Encoding.UTF8.GetString(unscrambleData, 0, unscrambleData.Length);
                    }
                }
            }

            if (json == null) {
                return null;
            }

            MetacomReceipt receipt;
            try {
                receipt = JsonConvert.DeserializeObject<MetacomReceipt>(json);
            }
            catch (Exception) {
                return null;
            }

            // The locale check is what separates the old format from the current one, since the
            // rest of the fields match.
            if (receipt == null || string.IsNullOrEmpty(receipt.Locale)) {
                return null;
            }

            return receipt;
        }

        /// <summary>
        /// The receipt file name is joined to the user data folder in the constructor.
        /// </summary>
        private static readonly string _localeSourceReceiptFileName = "LocaleSource.data";
        /// <summary>
        /// Used as a case-insensitive prefix, so it matches any regional German locale as well.
        /// </summary>
        private static readonly string _validMetacomLocale = "de";
        private static readonly Version _lastConsumerIosNuanceVersion = new Version(1, 31);

        /// <summary>
        /// The older receipt format, which stored a locale instead of a license table. It is only
        /// read here, never written.
        /// </summary>
        private class MetacomReceipt {
            [JsonConstructor]
            public MetacomReceipt(string deviceId, DateTime creationDateTime, string locale) {
                DeviceId = deviceId;
                CreationDateTime = creationDateTime;
                Locale = locale;
            }

            public string DeviceId { get; }

            public string Locale { get; }

            public DateTime CreationDateTime { get; }
        }

        /// <summary>
        /// The constructor is marked for Json.NET, which passes the JSON fields to it by parameter
        /// name, because the properties are get-only. Licenses maps product id strings to enabled
        /// flags and may be null in placeholders.
        /// </summary>
        private class Receipt {
            [JsonConstructor]
            public Receipt(string deviceId, DateTime creationDateTime, Dictionary<string, bool> licenses) {
                DeviceId = deviceId;
                CreationDateTime = creationDateTime;
                Licenses = licenses;
            }

            public string DeviceId { get; }

            public DateTime CreationDateTime { get; }

            public Dictionary<string, bool> Licenses { get; }
        }

        private enum ReceiptStatus {
            NoFile,
            InvalidFile,
            InvalidFormat,
            InvalidDevice,
            Success
        }

        /// <summary>
        /// Pairs a load status with a receipt. The receipt is a null-license placeholder for every
        /// status except Success.
        /// </summary>
        private class LoadReceiptResult {
            public ReceiptStatus Status {
                get; set;
            }

            public Receipt Receipt {
                get; set;
            }

            public LoadReceiptResult() {
            }           
        }

        /// <summary>
        /// Tries the whole locale first, then its first two characters. For example, "fr-CA"
        /// matches itself (false, true), while "de-AT" falls back to "de" (true, false). A null,
        /// empty or unknown locale enables neither engine.
        /// </summary>
        private (bool enableDefaultVoiceEngine, bool enableNuanceEngine) GetLocaleEngineMapping(string locale){
            if(!string.IsNullOrEmpty(locale)){
                // Dictionary keys are compared case-sensitively here, so "fr-ca" misses the exact
                // entry and falls back to "fr".
                if(_localeToVoiceEngineLicenseMapping.TryGetValue(locale, out var enableDefaultVoiceEngines)){//we should extra care about regional locales
                    return enableDefaultVoiceEngines;
                }
                var language = locale.Substring(0, 2);
                if(!language.Equals(locale, StringComparison.Ordinal)){//this means regional locale has been applied
                    if(_localeToVoiceEngineLicenseMapping.TryGetValue(language, out var result)){
                        return result;
                    }
                }
            }
            return (enableDefaultVoiceEngine: false, enableNuanceEngine: false);
        }
        #endregion


        #region Private Members

        private readonly ILogger _logger;
        private readonly IAppStore _appStore;
        private readonly SemaphoreSlim _asyncLock;
        private readonly CancellationTokenSource _asyncLockCts;
        private readonly IFileStore _fileSystem;
        private readonly string _hardwareId;
        private readonly bool _isIosEnterpriseApp;
        private readonly bool _isIosFullOrFreeApp;
        private readonly bool _isBritezaHardware;
        private readonly Briteza.Device.OperatingSystem _operatingSystem;
        private readonly string _receiptPath;
        private readonly SnapProductHelper _SnapProductHelper;
        private Receipt _receipt;

        /// <summary>
        /// Gives each locale a pair of flags: (default voice engine, Nuance engine). Every entry
        /// enables exactly one of the two. Most keys are language codes; "fr-CA" is the only
        /// regional key.
        /// </summary>
        private readonly ReadOnlyDictionary<string, (bool enableDefaultVoiceEngine, bool enableNuanceEngine)> _localeToVoiceEngineLicenseMapping =
            new ReadOnlyDictionary<string, (bool enableDefaultVoiceEngine, bool enableNuanceEngine)>(new Dictionary<string, (bool enableDefaultVoiceEngine, bool enableNuanceEngine)> {
                { "da", (true, false) },
                { "de", (true, false) },
                { "en", (true, false) },
                { "es", (true, false) },
                { "fo", (true, false) },
                { "fr", (true, false) },
                { "it", (true, false) },
                { "nb", (true, false) },
                { "nl", (true, false) },
                { "sv", (true, false) },
                { "ar", (false, true) },
                { "bg", (false, true) },
                { "bn", (false, true) },
                { "ca", (false, true) },
                { "cs", (false, true) },
                { "el", (false, true) },
                { "eu", (false, true) },
                { "fa", (false, true) },
                { "fi", (false, true) },
                { "fr-CA", (false, true) },
                { "gl", (false, true) },
                { "he", (false, true) },
                { "hi", (false, true) },
                { "hr", (false, true) },
                { "hu", (false, true) },
                { "id", (false, true) },
                { "ja", (false, true) },
                { "kn", (false, true) },
                { "ko", (false, true) },
                { "me", (false, true) },
                { "ms", (false, true) },
                { "pl", (false, true) },
                { "pt", (false, true) },
                { "ro", (false, true) },
                { "ru", (false, true) },
                { "sk", (false, true) },
                { "ta", (false, true) },
                { "te", (false, true) },
                { "th", (false, true) },
                { "tr", (false, true) },
                { "uk", (false, true) },
                { "vi", (false, true) },
                { "zh", (false, true) },
            });

        #endregion
    }


}
