/*
 * Tracks premium symbol libraries per product and keeps the symbol service and the user's
 * preferred library order in step with whether each product is enabled. The constructor marks
 * every library product Unknown and forces one hard-coded product to Disabled. It then subscribes
 * to the product manager's enable and disable events and starts an async refresh that installs or
 * uninstalls each product's library. TryUseImage allows images from enabled products; for any
 * other product it records the symbol id as in use and refuses. Install and uninstall flip the
 * status, register or remove the library, and adjust the preferred order. When notifying, they
 * also clear the in-use records and raise PremiumSymbolsStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;

namespace Snap.Core.Services
{
	public class SnapSymbolServiceExtensions : SymbolServiceExtensionsBase, ISnapSymbolDrm
	{
		private readonly ILogger _logger;
		private readonly IAppPaths _appPaths;
		private readonly ISnapProductManager _productManager;
		private readonly IUserService _userService;
		/// <summary>
		/// Status per product, seeded in InitProductState and changed only by install and
		/// uninstall.
		/// </summary>
		private readonly Dictionary<SnapProduct, ProductStatus> _perProductStatus;
		/// <summary>
		/// Symbol ids requested while their product was not enabled. A set, so repeated requests
		/// count once.
		/// </summary>
		private readonly Dictionary<SnapProduct, HashSet<int>> _perProductSymbolsInUse;
		/// <summary>
		/// Held only until the first user appears, then disposed in OnFirstUserCreated.
		/// </summary>
		private IDisposable _currentUserSubscription;

		public event PremiumSymbolsStatusChanged PremiumSymbolsStatusChanged;

		public SnapSymbolServiceExtensions(ILogger<SnapSymbolServiceExtensions> logger, ISnapProductManager productManager, IAppPaths appPaths, IUserService userService)
		{
			_logger = logger;
			_userService = userService;
			_productManager = productManager;
			_appPaths = appPaths;
			_perProductSymbolsInUse = new Dictionary<SnapProduct, HashSet<int>>();
			_perProductStatus = new Dictionary<SnapProduct, ProductStatus>();

			_productManager.SnapProductEnabled += OnSnapProductEnabled;
			_productManager.SnapProductDisabled += OnSnapProductDisabled;
			// Runs synchronously up to the Task.Yield, so the status dictionary is seeded before
			// the constructor returns. The per-product refresh continues afterwards, and its
			// failures go to FireAndForget with the logger.
			InitProductState().FireAndForget(_logger);
		}

		public bool AreSymbolsInUseForProduct(SnapProduct product) => GetNSymbolsInUseForProduct(product) > 0;

		/// <summary>
		/// Zero for a product that has never recorded a symbol.
		/// </summary>
		public int GetNSymbolsInUseForProduct(SnapProduct product)
		{
			if (_perProductSymbolsInUse.TryGetValue(product, out var containedSymbols))
				return containedSymbols.Count;

			return 0;
		}

		/// <summary>
		/// Empties the set in place, so the entry stays and later adds reuse it.
		/// </summary>
		public void ClearSymbolsInUseForProduct(SnapProduct product)
		{
			if (!_perProductSymbolsInUse.TryGetValue(product, out var containedSymbols))
				return;
			containedSymbols.Clear();
		}

		#region SymbolServiceExtensionsBase

		protected override bool TryUseImage(PremiumImage image)
		{
			var library = GetPremiumLibrary(image.LibraryId);
			if (library == null)
				return false;

			// A library not tied to any product is always usable.
			if (!library.SnapProduct.HasValue)
				return true;

			var product = library.SnapProduct.Value;
			// Unknown means the refresh has not reached this product yet. Installing here sets the
			// status to Enabled, so the first image from an Unknown product returns true.
			if (_perProductStatus[product] == ProductStatus.Unknown)
				InstallPremiumLibrary(product, false);

			var isProductEnabled = _perProductStatus[product] == ProductStatus.Enabled;
			if (isProductEnabled)
				return true;

			// The product is disabled, so record the symbol id for counting and refuse the image.
			if (!_perProductSymbolsInUse.TryGetValue(product, out var containedSymbols))
			{
				containedSymbols = new HashSet<int>();
				_perProductSymbolsInUse.Add(product, containedSymbols);
			}

			containedSymbols.Add(image.LibrarySymbolId);
			return false;
		}

		#endregion

		private async Task RefreshProductState()
		{
			// Yields so the constructor can return before the product queries start.
			await Task.Yield();

			foreach (var product in GetPremiumLibraryProducts())
				await RefreshProductStateFromPackage(product);
		}

		private PremiumLibrary GetPremiumLibrary(SnapProduct product)
		{
			return _premiumLibraries.FirstOrDefault(library => library.SnapProduct == product);
		}

		IEnumerable<SnapProduct> GetPremiumLibraryProducts() => _premiumLibraries.Where(library => library.SnapProduct.HasValue).Select(library => library.SnapProduct.Value);


		private void OnSnapProductEnabled(SnapProductInfo productInfo)
		{
			// The hard-coded product is never enabled through this event.
			if (productInfo.SnapProduct == SnapProduct.Widgit)
				return;

			var product = productInfo.SnapProduct;
			// Only acts on tracked products. Both Unknown and Disabled products get installed,
			// with notification.
			if (_perProductStatus.TryGetValue(product, out var productStatus) && productStatus != ProductStatus.Enabled) // check if already enabled
				InstallPremiumLibrary(product, true);
		}

		private void OnSnapProductDisabled(SnapProductInfo productInfo)
		{
			var product = productInfo.SnapProduct;
			// Only an Enabled product is uninstalled, so Unknown products are left alone.
			if (_perProductStatus.TryGetValue(product, out var productStatus) && productStatus == ProductStatus.Enabled)
				UninstallPremiumLibrary(product, true);
		}

		/// <summary>
		/// Returns the installed library's properties, or null when the library or its properties
		/// are missing, with no mismatch then. A mismatch is flagged when either version fails to
		/// parse or the available one is newer. For example, installed "1.2" with available "1.3"
		/// is a mismatch, while installed "1.3" with available "1.2" is not.
		/// </summary>
		private SymbolSetProperties TryGetPremiumLibraryProps(SnapProduct product, out bool hasVersionMismatch)
		{
			hasVersionMismatch = false;

			var library = GetPremiumLibrary(product);
			if (library == null)
				return null;

			var props = _symbolService.GetPropertiesForLibrary(library.Guid);
			if (props == null)
				return null;

			if (!Version.TryParse(props.Version, out var currentVersion))
				hasVersionMismatch = true;

			if (!Version.TryParse(library.LibraryVersion, out var availableVersion))
				hasVersionMismatch = true;

			if (!hasVersionMismatch && availableVersion > currentVersion)
				hasVersionMismatch = true;

			return props;
		}

		private Task InitProductState()
		{
			foreach (var library in _premiumLibraries)
			{
				if (library.SnapProduct == null)
					continue;
				_perProductStatus[library.SnapProduct.Value] = ProductStatus.Unknown;
			}

			// Set after the loop so this product stays Disabled even if a library names it.
			_perProductStatus[SnapProduct.Widgit] = ProductStatus.Disabled;
			return RefreshProductState();
		}

		private string GetProductSourcePath(SnapProduct product)
		{
			// Source archive in read-only app data, named from the enum value, for example Symbols
			// plus the product name plus ".zip".
			return Path.Combine(_appPaths.ReadonlyAppDataDir, "Symbols", $"Symbols{product}.zip");
		}

		private string GetProductExtractionPath(SnapProduct product)
		{
			// Extracted database location in the user data cache.
			return Path.Combine(Path.Combine(_appPaths.UserDataDir, "Support", "Cache", "Data", "Blobs", "Archive"), $"Symbols{product}.db3");
		}

		private void InstallPremiumLibrary(SnapProduct product, bool notify)
		{
			if (_perProductStatus[product] == ProductStatus.Enabled)
			{
				return; // no-op
			}

			// Set before the library work, so a repeat call stops at the guard above even if
			// nothing below gets registered.
			_perProductStatus[product] = ProductStatus.Enabled;
            SymbolSetProperties props = TryGetPremiumLibraryProps(product, out bool hasVersionMismatch);
            // Removes an outdated or unreadable install and clears props so the fresh-install path
            // below runs.
            if (hasVersionMismatch)
            {
                _logger.LogInformation($"{product} library version mismatch. Uninstalling previous version and installing new version.");

                _symbolService.RemoveLibrary(props, true);
                props = null;
            }

            if (props == null)
			{
				var sourcePath = GetProductSourcePath(product);
				var extractionPath = GetProductExtractionPath(product);

                bool isCleanInstall = false;
				// A missing database means extracting from the archive. A database that fails the
				// integrity check is deleted and extracted again. Otherwise the existing file is
				// registered.
				if (!File.Exists(extractionPath))
				{
                    isCleanInstall = true;
				}
                else if (!SQLiteUtilities.QuickIntegrityCheck(extractionPath))
                {
                    _logger.LogError($"{product} library db exists but is corrupt. Will attempt to repair by re-extracting.");
                    isCleanInstall = true;
                    File.Delete(extractionPath);
                }

				if (isCleanInstall)
				{
					// Without the source archive nothing is registered, but the status stays
					// Enabled.
					if (File.Exists(sourcePath))
					{
						var symbolLibrariesPath = Path.GetDirectoryName(extractionPath);
						_symbolService.AddOrUpdateLibrary(GetPremiumLibrary(product).Guid, sourcePath, symbolLibrariesPath);
					}
				}
				else
				{
					_symbolService.AddOrUpdateLibrary(GetPremiumLibrary(product).Guid, extractionPath);
				}

				// The order is changed only when the library was registered in this call.
				UpdateSymbolLibrariesOrder(product, true);
			}

			if (notify)
			{
				// Symbols recorded while disabled no longer matter once the product is enabled.
				ClearSymbolsInUseForProduct(product);
				PremiumSymbolsStatusChanged?.Invoke(product, true);
			}
		}

		private void UninstallPremiumLibrary(SnapProduct product, bool notify)
		{
			if (_perProductStatus[product] == ProductStatus.Disabled)
			{
				return;
			}

			_perProductStatus[product] = ProductStatus.Disabled;
			// The version result is ignored. Any installed copy is removed.
			var props = TryGetPremiumLibraryProps(product, out bool _);
			if (props != null)
			{
				_symbolService.RemoveLibrary(props, false);
			}

			UpdateSymbolLibrariesOrder(product, false);

			if (notify)
			{
				// Discard symbols that were set as in use before the refresh.
				ClearSymbolsInUseForProduct(product);
				PremiumSymbolsStatusChanged?.Invoke(product, false);
			}
		}

		private void UpdateSymbolLibrariesOrder(SnapProduct product, bool add)
		{
			// With no user yet, an add subscribes to CurrentUser changes so the order can be
			// applied later. A removal is simply skipped.
			var currentUser = _userService?.CurrentUser;
			if (currentUser == null)
			{
				if (add)
					_currentUserSubscription = _userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnFirstUserCreated);
				return;
			}

			var settings = currentUser?.Settings;
			if (settings == null)
				return;

			var premiumLibrary = GetPremiumLibrary(product);
			if (premiumLibrary == null)
				return;

			if (add)
			{
				var symbolOrder = settings.PreferredLibraryOrder;

				var newSymbolOrder = new List<Guid>();
				// With no saved order, the premium library goes first, followed by the installed
				// libraries in service order: installed [A, P, B] with premium P gives [P, A, B].
				// With a saved order, a missing premium library is appended: [A, B] gives [A, B,
				// P].
				if (symbolOrder == null)
				{
					// Make the Premium Symbols product the first in the order of preferred libraries.
					newSymbolOrder.Add(premiumLibrary.Guid);
					var initialOrder = _symbolService.LibrariesInstalled();
					foreach (var source in initialOrder)
					{
						var guid = source.Guid;
						if (guid.Equals(premiumLibrary.Guid))   // It has already been added to the front.
							continue;

						newSymbolOrder.Add(source.Guid);
					}
				}
				else
				{
					newSymbolOrder.AddRange(symbolOrder);
					if (!newSymbolOrder.Contains(premiumLibrary.Guid))
						newSymbolOrder.Add(premiumLibrary.Guid);
				}

				settings.PreferredLibraryOrder = newSymbolOrder;
			}
			else
			{
				var symbolOrder = settings.PreferredLibraryOrder;

				if (symbolOrder == null)
					return;

				if (!symbolOrder.Contains(premiumLibrary.Guid))
					return;

				// Edits the saved list in place and then assigns it back to the setting.
				symbolOrder.Remove(premiumLibrary.Guid);
				settings.PreferredLibraryOrder = symbolOrder;
			}
		}

		private async Task RefreshProductStateFromPackage(SnapProduct product)
		{
			var alwaysEnabled = await _productManager.IsProductEnabledAsync(product);
			// This product is always forced off, whatever the product manager reports.
			if (product == SnapProduct.Widgit)
				alwaysEnabled = false;

			if (alwaysEnabled)
				InstallPremiumLibrary(product, true);
			else
				UninstallPremiumLibrary(product, true);
		}

		private void OnFirstUserCreated(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// One-shot: the subscription is dropped at the first CurrentUser change, then the
			// order is reapplied for each enabled product.
			_currentUserSubscription?.Dispose();
			_currentUserSubscription = null;

			foreach (var product in GetPremiumLibraryProducts())
			{
				if (_perProductStatus[product] != ProductStatus.Enabled)
					continue;
				UpdateSymbolLibrariesOrder(product, true);
			}
		}

		private enum ProductStatus
		{
			// Unknown state. Initial state before installation.
			Unknown,
			// Status enabled. The product has been installed.
			Enabled,
			// Status disabled. The product hasn't been installed, yet.
			Disabled
		}
	}
}
