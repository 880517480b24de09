/*
 * Maps SnapProduct enum values to fixed string product ids and back, and provides display names
 * for products. An instance builds its id table in the constructor; both lookups and the
 * identifier listing walk that same list. Static properties compare the app's bundle identifier
 * with known ids. That identifier is cached in a static field, either set through
 * SetBundleIdentifier or resolved from IApplicationInfo on first use.
 */
#region Using Directives


using System;
using System.Collections.Generic;

using Snap.Core.Utilities;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Locale;

#endregion


namespace Snap.Core.ProductManagement.Snap {

    public class SnapProductHelper {

        #region Public Static Methods

		/// <summary>
		/// Overwrites the cached identifier, so the bundle-id properties use this value instead of
		/// asking IApplicationInfo.
		/// </summary>
		public static void SetBundleIdentifier(string bundleIdentifier)
        {
            _bundleIdentifier = bundleIdentifier;
        }

        #endregion


        #region Construction

        /// <summary>
        /// The order here is the order GetBritezaProductIdentifiers yields ids and the order both
        /// lookups search in. SnapProduct.Unknown has no entry.
        /// </summary>
        public SnapProductHelper() {
            _products = new List<SnapProductId>();
			foreach(var tuple in new [] { 
                (SnapProduct.Speaking, "com.zalreria.snap.speech"),
                (SnapProduct.Metacom,  "com.zalreria.snap.metacom"),
                (SnapProduct.Welderia,  "com.zalreria.snap.speech.welderia"),
                (SnapProduct.Nuance,   "com.zalreria.snap.speech.nuance"),
                (SnapProduct.PODD,     "com.zalreria.snap.podd"),
                (SnapProduct.Gateway,  "com.zalreria.snap.gateway"),
                (SnapProduct.Widgit,   "com.zalreria.snap.widgit"),
                (SnapProduct.TheVoiceKeeper,  "com.zalreria.snap.thevoicekeeper") }) {

                _products.Add(new SnapProductId(tuple.Item1, tuple.Item2));
			}
        }

        #endregion


        #region Private Static Methods

        /// <summary>
        /// Resolved lazily and then cached for all instances. If the resolve returns null, it is
        /// tried again on the next read.
        /// </summary>
        private static string BundleIdentifier {
            get {
                if (_bundleIdentifier == null) {
                    _bundleIdentifier = CoreIoc.Provider.Resolve<IApplicationInfo>().GetBundleIdentifier();
                }
                return _bundleIdentifier;
            }
        }

        #endregion


        #region Public Static Properties

        public static string BundledSpeechProductId => "com.zalreria.snap.bundledspeech";

        /// <summary>
        /// Each of these checks is ordinal and case-sensitive, and at most one of them can be true
        /// for a given identifier.
        /// </summary>
        public static bool IsIosFreeApp => string.Equals(_iOSFreeAppBundleId, BundleIdentifier, StringComparison.Ordinal);

        public static bool IsIosFullApp => string.Equals(_iOSFullAppBundleId, BundleIdentifier, StringComparison.Ordinal);

        public static bool IsIosDeviceApp => string.Equals(_iOSDeviceAppBundleId, BundleIdentifier, StringComparison.Ordinal);

        public static bool IsIosEnterpriseApp => string.Equals(_iOSEnterpriseAppBundleId, BundleIdentifier, StringComparison.Ordinal);

        public static bool IsIosLegacySpeechCaseApp => string.Equals(_iOSLegacySpeechCaseAppBundleId, BundleIdentifier, StringComparison.Ordinal);

        #endregion


        #region Public Static Methods

        /// <summary>
        /// Maps each product to its localized display name from Strings. Unknown and any unlisted
        /// value give null.
        /// </summary>
        public static string SnapProductToProductName(SnapProduct product) {
            switch (product) {
                case SnapProduct.Unknown:        return null;
                case SnapProduct.Speaking:       return Strings.SpeakingPurchaseName;
                case SnapProduct.Metacom:        return Strings.MetacomSymbolsName;
                case SnapProduct.Welderia:        return Strings.WelderiaEnginePurchaseName;
                case SnapProduct.Nuance:         return Strings.NuanceEnginePurchaseName2;
                case SnapProduct.PODD:           return Strings.PoddPageSetName;
                case SnapProduct.Gateway:        return Strings.GatewayPageSetName;
                case SnapProduct.Widgit:         return Strings.WidgitSymbolsName;
                case SnapProduct.TheVoiceKeeper: return Strings.TheVoiceKeeperEnginePurchaseName;
                default: return null;
            }
        }
        #endregion


        #region Public Methods
        
        /// <summary>
        /// A linear search that returns the first match. It returns null for SnapProduct.Unknown or
        /// any value missing from the table.
        /// </summary>
        public string SnapProductToBritezaProductId(SnapProduct snapProduct) {
            foreach (var product in _products) {
                if (product.SnapProduct == snapProduct) {
                    return product.BritezaProductId;
                }
            }
            return null;
        }
        /// <summary>
        /// Compares ids case-insensitively, so a differently cased id still matches. If nothing
        /// matches, it returns SnapProduct.Unknown.
        /// </summary>
        public SnapProduct BritezaProductIdToSnapProduct(string britezaProductId) {
            foreach (var product in _products) {
                if (product.BritezaProductId.Equals(britezaProductId, StringComparison.OrdinalIgnoreCase)) {
                    return product.SnapProduct;
                }
            }
            return SnapProduct.Unknown;
        }

        /// <summary>
        /// A lazy iterator, so each enumeration walks the list again.
        /// </summary>
        public IEnumerable<string> GetBritezaProductIdentifiers() {
            foreach (var product in _products) {
                yield return product.BritezaProductId;
            }
        }

        #endregion


        #region Private Static Members

        private static readonly string _iOSFreeAppBundleId = "com.zalreria.snap";
        private static readonly string _iOSFullAppBundleId = "com.zalreria.snapfull";
        private static readonly string _iOSDeviceAppBundleId = "com.zalreria.b2b.snapfull";
        private static readonly string _iOSEnterpriseAppBundleId = "com.zalreria.b2b.snapvpp";
        private static readonly string _iOSLegacySpeechCaseAppBundleId = "com.zalreria.snap-enterprise";

        private static string _bundleIdentifier;

        #endregion


        #region Private SnapProductId Class

        private class SnapProductId {
            #region Public Properties

            public SnapProduct SnapProduct { get; }
            public string BritezaProductId { get; }

            #endregion

            #region Construction

            /// <summary>
            /// Rejects both null and empty ids with an ArgumentNullException, so every entry in the
            /// table has a usable id.
            /// </summary>
            public SnapProductId(SnapProduct snapProduct, string britezaProductId) {
                if (string.IsNullOrEmpty(britezaProductId)) {
                    throw new ArgumentNullException();
                }

                SnapProduct = snapProduct;
                BritezaProductId = britezaProductId;
            }

            #endregion
        }

        #endregion


        #region Private Members

        private readonly List<SnapProductId> _products;
        #endregion
    }
}
