/*
 * Backs the store section of system settings: it loads the Speech, PODD and Gateway products from
 * the app store, then shows a store error, a restore panel or an activated panel, and it reacts to
 * app-store and product-manager events. The constructor resolves its services, subscribes to those
 * events, localizes labels and starts the product load without awaiting it; Dispose removes the
 * same subscriptions. Every visible state is set through SetUiState, which also refreshes the
 * error and activation-key labels, the copy command and the license list from the shared fields
 * _activationKey, _storeErrorLocalizedMessage and _storeErrorMessageKey.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
	public sealed class SystemSettingsStoreViewModel : SnapViewModelBase, IEditorViewModel, ILocalizable, IDisposable
	{
		/// <summary>
		/// Each value maps to one fixed set of the seven visibility flags in SetUiState.
		/// </summary>
		private enum UIState { Loading, StoreError, Restore, Restored, Restoring }

		private readonly ILogger _logger;
		private readonly SnapAppStore _appStore;
		private readonly ISnapProductManager _productManager;
		private readonly IDialogPresenter _dialogPresenter;
		private readonly IUINotificationPublishingService _notificationService;

		/// <summary>
		/// Set only by OnRestoreCompleted for activation-key stores and null until then; it drives
		/// ActivationKeyLabel, CopyActivationKeyCommand and UpdateLicenseDetails.
		/// </summary>
		private string _activationKey;
		private AlertDialogViewModel _alertDialogViewModel;
		/// <summary>
		/// Holds the already localized error of the most recent failed product request;
		/// GetStoreErrorLabel shows it in preference to the key below.
		/// </summary>
		private string _storeErrorLocalizedMessage;
		/// <summary>
		/// A resource key that is localized only when the label is built; each successful product
		/// request sets it to null.
		/// </summary>
		private string _storeErrorMessageKey;

		/// <summary>
		/// Filled by UpdateLicenseDetails with one bullet line per distinct purchased product.
		/// </summary>
		public ObservableCollection<string> LicenseDetailsStrings { get; } = new ObservableCollection<string>();

		/// <summary>
		/// The event subscriptions made here keep this instance reachable from the store and
		/// product manager until Dispose removes them.
		/// </summary>
		public SystemSettingsStoreViewModel(IPageSetEditor editor)
		{
			Editor = editor;

			_logger = CoreIoc.Provider.Resolve<ILogger<SystemSettingsStoreViewModel>>();
			_appStore = CoreIoc.Provider.Resolve<SnapAppStore>();
			_productManager = CoreIoc.Provider.Resolve<ISnapProductManager>();
			_dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
			_notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();

			_appStore.TransactionCompleted += OnTransactionCompleted;
			_appStore.RestoreFailed += OnRestoreFailed;
			_appStore.RestoreCompleted += OnRestoreCompleted;
			_productManager.SnapProductEnabled += OnSnapProductEnabled;
			_productManager.SnapProductDisabled += OnSnapProductDisabled;

			// Runs before any restore has set _activationKey, so ActivationKeyLabel is first
			// formatted with a null key.
			Localize();

			// The constructor returns before any product has loaded; the view learns of products
			// and state only through later property-change notifications.
			UpdateStoreProducts().FireAndForget(_logger);
		}

		private string storeErrorLabel;
		public string StoreErrorLabel
		{
			get => storeErrorLabel;
			private set
			{
				// Ordinal comparison means a value equal to the current one raises no
				// notification; the other setters follow the same pattern.
				if (string.Equals(storeErrorLabel, value, StringComparison.Ordinal)) { return; }
				storeErrorLabel = value;
				RaisePropertyChanged(() => StoreErrorLabel);
			}
		}

		private string restorePurchasesLabel;
		public string RestorePurchasesLabel
		{
			get => restorePurchasesLabel;
			private set
			{
				if (string.Equals(restorePurchasesLabel, value, StringComparison.Ordinal)) { return; }
				restorePurchasesLabel = value;
				RaisePropertyChanged(() => RestorePurchasesLabel);
			}
		}

		private string restorePurchasesHelpLabel;
		public string RestorePurchasesHelpLabel
		{
			get => restorePurchasesHelpLabel;
			private set
			{
				if (string.Equals(restorePurchasesHelpLabel, value, StringComparison.Ordinal)) { return; }
				restorePurchasesHelpLabel = value;
				RaisePropertyChanged(() => RestorePurchasesHelpLabel);
			}
		}

		private string deactivateKeyLabel;
		public string DeactivateKeyLabel
		{
			get => deactivateKeyLabel;
			private set
			{
				if (string.Equals(deactivateKeyLabel, value, StringComparison.Ordinal)) { return; }
				deactivateKeyLabel = value;
				RaisePropertyChanged(() => DeactivateKeyLabel);
			}
		}

		private string activationKeyLabel;
		public string ActivationKeyLabel
		{
			get => activationKeyLabel;
			private set
			{
				if (string.Equals(activationKeyLabel, value, StringComparison.Ordinal)) { return; }
				activationKeyLabel = value;
				RaisePropertyChanged(() => ActivationKeyLabel);
			}
		}

		private StoreProductViewModel speechProductViewModel;
		public StoreProductViewModel SpeechProductViewModel
		{
			get => speechProductViewModel;
			private set
			{
				// UpdateStoreProducts always builds a new StoreProductViewModel on success, so
				// each successful load raises this notification.
				if (Equals(speechProductViewModel, value)) { return; }
				speechProductViewModel = value;
				RaisePropertyChanged(() => SpeechProductViewModel);
			}
		}

		private StoreProductViewModel poddProductViewModel;
		public StoreProductViewModel PoddProductViewModel
		{
			get => poddProductViewModel;
			private set
			{
				if (Equals(poddProductViewModel, value)) { return; }
				poddProductViewModel = value;
				RaisePropertyChanged(() => PoddProductViewModel);
			}
		}

		private StoreProductViewModel gatewayProductViewModel;
		public StoreProductViewModel GatewayProductViewModel
		{
			get => gatewayProductViewModel;
			private set
			{
				if (Equals(gatewayProductViewModel, value)) { return; }
				gatewayProductViewModel = value;
				RaisePropertyChanged(() => GatewayProductViewModel);
			}
		}

		private StoreProductViewModel metacomProductViewModel;
		public StoreProductViewModel MetacomProductViewModel
		{
			get => metacomProductViewModel;
			private set
			{
				if (Equals(metacomProductViewModel, value)) { return; }
				metacomProductViewModel = value;
				RaisePropertyChanged(() => MetacomProductViewModel);
			}
		}

		private bool loadingProgressVisible;
		public bool LoadingProgressVisible
		{
			get => loadingProgressVisible;
			private set
			{
				if (loadingProgressVisible == value) { return; }
				loadingProgressVisible = value;
				RaisePropertyChanged(() => LoadingProgressVisible);
			}
		}

		private bool productsVisible;
		public bool ProductsVisible
		{
			get => productsVisible;
			private set
			{
				if (productsVisible == value) { return; }
				productsVisible = value;
				RaisePropertyChanged(() => ProductsVisible);
			}
		}

		private bool storeErrorVisible;
		public bool StoreErrorVisible
		{
			get => storeErrorVisible;
			private set
			{
				if (storeErrorVisible == value) { return; }
				storeErrorVisible = value;
				RaisePropertyChanged(() => StoreErrorVisible);
			}
		}

		private bool restorePurchasesButtonVisible;
		public bool RestorePurchasesButtonVisible
		{
			get => restorePurchasesButtonVisible;
			private set
			{
				if (restorePurchasesButtonVisible == value) { return; }
				restorePurchasesButtonVisible = value;
				// The command's can-execute reads this flag, so the command property is raised as
				// well and bindings re-read it.
				RaisePropertyChanged(() => RestorePurchasesCommand);
				RaisePropertyChanged(() => RestorePurchasesButtonVisible);
			}
		}

		private bool deactivateKeyButtonVisible;
		public bool DeactivateKeyButtonVisible
		{
			get => deactivateKeyButtonVisible;
			private set
			{
				if (deactivateKeyButtonVisible == value) { return; }
				deactivateKeyButtonVisible = value;
				// Raised for the same reason as the restore command: its can-execute reads this
				// flag.
				RaisePropertyChanged(() => DeactivateKeyCommand);
				RaisePropertyChanged(() => DeactivateKeyButtonVisible);
			}
		}

		private bool activationKeyLabelVisible;
		public bool ActivationKeyLabelVisible
		{
			get => activationKeyLabelVisible;
			private set
			{
				if (activationKeyLabelVisible == value) { return; }
				activationKeyLabelVisible = value;
				RaisePropertyChanged(() => ActivationKeyLabelVisible);
			}
		}

		private bool restoreProgressVisible;
		public bool RestoreProgressVisible
		{
			get => restoreProgressVisible;
			private set
			{
				if (restoreProgressVisible == value) { return; }
				restoreProgressVisible = value;
				RaisePropertyChanged(() => RestoreProgressVisible);
			}
		}

		private readonly CommandDictionary _commands = new CommandDictionary();

		/// <summary>
		/// Each command property asks _commands for its command, passing an execute action and a
		/// can-execute check.
		/// </summary>
		public IMvxCommand DeactivateKeyCommand => _commands.Get(() => MaybeDeactivateKey(), () => DeactivateKeyButtonVisible);
		public IMvxCommand RestorePurchasesCommand => _commands.Get(() =>
		{
			// Switching to Restoring first hides the button and shows progress before the restore
			// starts; the outcome arrives later through RestoreCompleted or RestoreFailed, not
			// from this task.
			SetUiState(UIState.Restoring);
			_appStore.RestorePurchasesAsync().FireAndForget(_logger);
		}, () => RestorePurchasesButtonVisible);

		/// <summary>
		/// Enabled only when the key is non-blank; because _activationKey has no notifying setter,
		/// SetUiState raises this command's CanExecuteChanged on every call.
		/// </summary>
		public IMvxCommand CopyActivationKeyCommand => _commands.Get(() => CoreIoc.Provider.Resolve<IClipboard>().CopyText(_activationKey), () => !string.IsNullOrWhiteSpace(_activationKey));

		public void Dispose()
		{
			// Dispose(true) detaches every event handler attached in the constructor.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private IPageSetEditor editor;
		public IPageSetEditor Editor
		{
			get => editor;
			set
			{
				if (Equals(editor, value)) { return; }
				editor = value;
				RaisePropertyChanged(() => Editor);
			}
		}

		/// <summary>
		/// Re-reads the label strings for the current culture. Unlike SetUiState, it formats
		/// ActivationKeyLabel even when the key is null.
		/// </summary>
		public void Localize()
		{
			RestorePurchasesLabel = Strings.RestorePurchasesTitle;
			RestorePurchasesHelpLabel = Strings.RestorePurchasesHelpText;
			DeactivateKeyLabel = Strings.DeactivateKeyTitle;
			ActivationKeyLabel = string.Format(Strings.ActivationKeyFormat, _activationKey);
			StoreErrorLabel = GetStoreErrorLabel();
		}

		/// <summary>
		/// Awaits the Speech, PODD and Gateway requests in turn. A failed request records its
		/// localized error and leaves that product property unchanged. A successful one creates the
		/// product view model. Example: if Speech and PODD succeed and Gateway fails with error E,
		/// the message becomes E, GatewayProductViewModel keeps its prior value (null on first
		/// load) and the final state is StoreError.
		/// </summary>
		private async Task UpdateStoreProducts()
		{
			//
			// List 1 - SpeechProducts
			//

			var speechProduct = SnapProduct.Speech;
			var request = await _appStore.GetSnapProductAsync(speechProduct);

			// Only the Speech request is checked for a mismatched product; a mismatch throws out
			// of this task and stops the later requests.
			if (!request.Success)
				_storeErrorLocalizedMessage = request.LocalizedError;
			else if (speechProduct != request.SnapProduct)
				throw new InvalidOperationException("A request to the app store should only return 1 requested product, check bundleId and productIds.");

			if (request.Success)
			{
				SpeechProductViewModel = new StoreProductViewModel(request);
				_storeErrorMessageKey = null;
			}

			//
			// List 2 - Optional Products
			//

			request = await _appStore.GetSnapProductAsync(SnapProduct.PODD);

			if (!request.Success)
				_storeErrorLocalizedMessage = request.LocalizedError;

			if (request.Success)
			{
				PoddProductViewModel = new StoreProductViewModel(request);
				_storeErrorMessageKey = null;
			}

			request = await _appStore.GetSnapProductAsync(SnapProduct.Gateway);

			if (!request.Success)
				_storeErrorLocalizedMessage = request.LocalizedError;


			if (request.Success)
			{
				GatewayProductViewModel = new StoreProductViewModel(request);
				_storeErrorMessageKey = null;
			}

			// Metacom is always cleared here; the following block picks Restored or Restore from
			// IsRestored when neither error field is set, and StoreError otherwise.
			MetacomProductViewModel = null;

			//
			// Handle results
			//

			if (string.IsNullOrEmpty(_storeErrorLocalizedMessage) && string.IsNullOrEmpty(_storeErrorMessageKey))
				SetUiState(_appStore.IsRestored ? UIState.Restored : UIState.Restore);
			else
				SetUiState(UIState.StoreError);
		}

		/// <summary>
		/// Labels, the copy command and the license list are refreshed on every call, whatever the
		/// state; each state branch then sets all seven visibility flags.
		/// </summary>
		private void SetUiState(UIState state)
		{
			StoreErrorLabel = GetStoreErrorLabel();
			// A null key yields a null label instead of a format with an empty key.
			ActivationKeyLabel = _activationKey == null ? null : string.Format(Strings.ActivationKeyFormat, _activationKey);
			CopyActivationKeyCommand.RaiseCanExecuteChanged();

			// Not awaited, so the license list can change after the visibility flags below have
			// been set.
			UpdateLicenseDetails().FireAndForget(_logger);

			// Loading has no return, but none of the later equality checks match it.
			if (state == UIState.Loading)
			{
				LoadingProgressVisible = true; // Loading
				ProductsVisible = false;
				StoreErrorVisible = false;
				RestorePurchasesButtonVisible = false;
				DeactivateKeyButtonVisible = false;
				ActivationKeyLabelVisible = false;
				RestoreProgressVisible = false;
			}

			if (state == UIState.StoreError)
			{
				LoadingProgressVisible = false;
				ProductsVisible = false;
				StoreErrorVisible = true;
				RestorePurchasesButtonVisible = false;
				DeactivateKeyButtonVisible = false;
				ActivationKeyLabelVisible = false;
				RestoreProgressVisible = false;
				return;
			}

			if (state == UIState.Restore)
			{
				LoadingProgressVisible = false;
				ProductsVisible = true;
				StoreErrorVisible = false;
				RestorePurchasesButtonVisible = true;
				DeactivateKeyButtonVisible = false;
				ActivationKeyLabelVisible = false;
				RestoreProgressVisible = false;
				return;
			}

			if (state == UIState.Restored)
			{
				LoadingProgressVisible = false;
				ProductsVisible = true;
				StoreErrorVisible = false;
				RestorePurchasesButtonVisible = false;
				DeactivateKeyButtonVisible = true;
				ActivationKeyLabelVisible = true;
				RestoreProgressVisible = false;
				return;
			}

			if (state == UIState.Restoring)
			{
				LoadingProgressVisible = false;
				ProductsVisible = true;
				StoreErrorVisible = false;
				RestorePurchasesButtonVisible = false;
				DeactivateKeyButtonVisible = false;
				ActivationKeyLabelVisible = false;
				RestoreProgressVisible = true;
				return;
			}
		}

		/// <summary>
		/// The localized message wins; otherwise the key is localized with Strings.Culture; with
		/// both null the label is null.
		/// </summary>
		private string GetStoreErrorLabel() => _storeErrorLocalizedMessage ?? (_storeErrorMessageKey == null ? null : Localizer.Instance.Localize(_storeErrorMessageKey, Strings.Culture));

		/// <summary>
		/// Shows a confirmation dialog. Its callback closes whatever dialog _alertDialogViewModel
		/// holds at that moment, clears the field, and starts deactivation only when the result is
		/// Ok.
		/// </summary>
		private void MaybeDeactivateKey()
		{
			_alertDialogViewModel = new AlertDialogViewModel("GenericWarning", "DeactivateKeyWarning", "GenericOK", "GenericCancel", result =>
			{
				_dialogPresenter.CloseDialog(_alertDialogViewModel);
				_alertDialogViewModel = null;

				if (result == ModalResult.Ok)
				{
					DeactivateKeyAsync().FireAndForget(_logger);
				}
			});

			_dialogPresenter.ShowDialog(new StandardDialogInfo(_alertDialogViewModel));
		}

		/// <summary>
		/// Acts only for activation-key stores. Progress is shown during the relinquish. On failure
		/// the state goes back to Restored and an error dialog shows the store's message; on
		/// success the state becomes Restore.
		/// </summary>
		private async Task DeactivateKeyAsync()
		{
			if (!_appStore.IsActivationKeyStore)
				return;

			SetUiState(UIState.Restoring);

			var result = await _appStore.RelinquishPurchasesAsync();

			if (!result.Success)
			{
				SetUiState(UIState.Restored);
				_alertDialogViewModel = new AlertDialogViewModel(new DefaultLocalizedTextProvider("StoreError"), new StoreProductViewModel.PassthroughLocalizedTextProvider(result.LocalizedError), "GenericOK", null, modalResult =>
				{
					_dialogPresenter.CloseDialog(_alertDialogViewModel);
					_alertDialogViewModel = null;
				});

				_dialogPresenter.ShowDialog(new StandardDialogInfo(_alertDialogViewModel));
				return;
			}

			SetUiState(UIState.Restore);
		}

		/// <summary>
		/// PODD and Gateway descriptions depend on whether Speech is enabled; a product that has
		/// not loaded stays null and is skipped.
		/// </summary>
		private void UpdatePoddAndGatewayDescriptions()
		{
			var speechEnabled = _productManager.IsProductEnabled(SnapProduct.Speech);

			if (PoddProductViewModel != null)
				PoddProductViewModel.SetDescriptionKey(speechEnabled ? "PoddSubscriptionDescription" : "PoddNoSpeechSubscriptionDescription");
			if (GatewayProductViewModel != null)
				GatewayProductViewModel.SetDescriptionKey(speechEnabled ? "GatewaySubscriptionDescription" : "GatewayNoSpeechSubscriptionDescription");
		}

		/// <summary>
		/// Only the two monthly subscription types queue a notification; isRestore is not read, so
		/// restored transactions notify too.
		/// </summary>
		private void OnTransactionCompleted(SnapAppStoreProductType product, bool isRestore)
		{
			if (product != SnapAppStoreProductType.GatewaySubscriptionMonthly && product != SnapAppStoreProductType.PODDSubscriptionMonthly)
				return;

			// Any product reaching here is one of the two checked above, so everything other than
			// Gateway is PODD.
			var name = product == SnapAppStoreProductType.GatewaySubscriptionMonthly ? Strings.GatewayPageSetName : Strings.PoddPageSetName;
			var message = string.Format(Strings.PurchasedContentMessageFormat, name);

			_notificationService.QueueNotification(UINotification.Create(message));
		}

		/// <summary>
		/// As an async void event handler, it runs after the awaited key fetch. A blank key means
		/// Restore and any other key means Restored. Stores without activation keys go straight to
		/// Restored.
		/// </summary>
		private async void OnRestoreCompleted()
		{
			if (_appStore.IsActivationKeyStore)
			{
				_activationKey = await _appStore.GetActivationKeyAsync();

				if (string.IsNullOrWhiteSpace(_activationKey))
					SetUiState(UIState.Restore);
				else
					SetUiState(UIState.Restored);
			}
			else
			{
				SetUiState(UIState.Restored);
			}
		}

		private void OnRestoreFailed(string localizedError, bool errorHandled)
		{
			// The state resets to Restore even when errorHandled is true; only the dialog is
			// skipped in that case.
			SetUiState(UIState.Restore);

			if (errorHandled)
				return;

			// The title comes from a resource key, while the body passes the store's already
			// localized error through as it is.
			_alertDialogViewModel = new AlertDialogViewModel(new DefaultLocalizedTextProvider("StoreError"), new StoreProductViewModel.PassthroughLocalizedTextProvider(localizedError), "GenericOK", null, modalResult =>
			{
				_dialogPresenter.CloseDialog(_alertDialogViewModel);
				_alertDialogViewModel = null;
			});

			_dialogPresenter.ShowDialog(new StandardDialogInfo(_alertDialogViewModel));
		}

		/// <summary>
		/// A blank key empties the list. Otherwise purchases are fetched, and a fetch exception is
		/// logged and treated as an empty result.
		/// </summary>
		private async Task UpdateLicenseDetails()
		{
			if (string.IsNullOrWhiteSpace(_activationKey))
			{
				LicenseDetailsStrings.Clear();
				return;
			}

			var purchasedProducts = new List<SnapAppStoreProductType>();
			try
			{
				purchasedProducts = await _appStore.GetPurchasedProductsAsync();
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Exception thrown in UpdateLicenseDetails.");
			}

			// An empty result leaves the existing lines in place; only a non-empty one replaces
			// them.
			if (purchasedProducts.Count > 0)
			{
				LicenseDetailsStrings.Clear();
				// Several store products can map to the same product; the set dedupes them, so two
				// store products that both map to Speech produce a single line.
				var purchasedSnapProducts = new HashSet<SnapProduct>();

				foreach (var p in purchasedProducts)
				{
					foreach (var snapProduct in SnapAppStoreProductSource.GetAssoicatedSnapProducts(p))
					{
						purchasedSnapProducts.Add(snapProduct);
					}
				}

				foreach (var p in purchasedSnapProducts)
				{
					LicenseDetailsStrings.Add("⬤  " + SnapProductHelper.SnapProductToProductName(p));
				}
			}
		}

		private void OnSnapProductDisabled(SnapProductInfo productInfo)
		{
			// Only Speech toggles matter, because they change the PODD and Gateway description
			// keys.
			if (productInfo.SnapProduct == SnapProduct.Speech)
			{
				UpdatePoddAndGatewayDescriptions();
			}
		}

		private void OnSnapProductEnabled(SnapProductInfo productInfo)
		{
			// Mirrors OnSnapProductDisabled so both enabling and disabling Speech refresh the
			// descriptions.
			if (productInfo.SnapProduct == SnapProduct.Speech)
			{
				UpdatePoddAndGatewayDescriptions();
			}
		}

		private void Dispose(bool disposing)
		{
			// With disposing false nothing is released; the handlers removed here are exactly
			// those the constructor added.
			if (disposing)
			{
				_appStore.TransactionCompleted -= OnTransactionCompleted;
				_appStore.RestoreCompleted -= OnRestoreCompleted;
				_appStore.RestoreFailed -= OnRestoreFailed;
				_productManager.SnapProductEnabled -= OnSnapProductEnabled;
				_productManager.SnapProductDisabled -= OnSnapProductDisabled;
			}
		}
	}
}
