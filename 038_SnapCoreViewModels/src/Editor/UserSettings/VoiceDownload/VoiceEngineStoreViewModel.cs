/*
 * Backs a modal store screen with one speech subscription product and two voice account entries,
 * and afterwards reports whether anything affecting the available voice engines changed while it
 * was open. The constructor snapshots both accounts' stored credentials, subscribes to
 * product-enabled events, starts building the two account view models asynchronously and builds
 * the store product synchronously. DidAvailableVoiceEnginesChange compares the current credentials
 * with that snapshot and checks the event flag. Dispose unsubscribes from the product manager and
 * disposes the child view models it created.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System;
using System.Threading.Tasks;
using Briteza.Device;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public class VoiceEngineStoreViewModel : ModalStoreViewModel
    {
        private readonly ILogger _logger = Ioc.CoreIoc.Provider.Resolve<ILogger<VoiceEngineStoreViewModel>>();

        private readonly ISnapProductManager _snapProductManager;
        private readonly ICredentialsStore _credentialsStore;
        private readonly IWelderiaMovClient _welderiaMovClient;
        private readonly IElevenLabsCredentialsStore _elevenLabsCredentialsStore;
        private readonly IElevenLabsCredentialsDelegate _elevenLabsCredentialsDelegate;

        /// <summary>
        /// Snapshot taken once in the constructor, before the user can edit either account on this
        /// screen; every later change check compares against these values and they are never
        /// refreshed.
        /// </summary>
        private readonly bool _hadWelderiaCredentials;
        private readonly bool _hadElevenLabsCredentials;
        private readonly Credentials _initialWelderiaCredentials;
        private readonly Credentials _initialElevenLabsCredentials;

        /// <summary>
        /// Set by any SnapProductEnabled event and never reset, so once one event arrives,
        /// DidAvailableVoiceEnginesChange returns true for the rest of this instance's life.
        /// </summary>
        private bool _snapProductStateChanged;

        private string _storeAvailabilityMessage;
        private StoreProductViewModel _speechProductViewModel;
        private VoiceAccountViewModel _welderiaMovAccountViewModel;
        private VoiceAccountViewModel _elevenLabsAccountViewModel;
        private bool _productsLoaded;

        /// <summary>
        /// The base receives the Unknown product type and a callback that discards its result
        /// argument and only invokes resultAction when it is not null.
        /// </summary>
        public VoiceEngineStoreViewModel(Action resultAction)
            : base(SnapAppStoreProductType.Unknown, result =>
            {
                resultAction?.Invoke();
            })
        {
            _snapProductManager = Ioc.CoreIoc.Provider.Resolve<ISnapProductManager>();
            // This subscription is undone in Dispose.
            _snapProductManager.SnapProductEnabled += OnSnapProductStateChanged;

            _credentialsStore = Ioc.CoreIoc.Provider.Resolve<ICredentialsStore>();
            _welderiaMovClient = Ioc.CoreIoc.Provider.Resolve<IWelderiaMovClient>();
            _elevenLabsCredentialsStore = Ioc.CoreIoc.Provider.Resolve<IElevenLabsCredentialsStore>();
            _elevenLabsCredentialsDelegate = Ioc.CoreIoc.Provider.Resolve<IElevenLabsCredentialsDelegate>();

            // The read result and the credentials are stored separately, so the change check can
            // tell "no credentials" from "credentials with different values".
            _hadWelderiaCredentials = _credentialsStore.TryReadCredentials(_welderiaMovClient.Identifier, out _initialWelderiaCredentials);
            // Not awaited, so WelderiaMovAccountViewModel is still null when the constructor
            // returns and is only set, with a property change notification, once IsClosed
            // completes.
            CreateWelderiaMovAccountViewModel().FireAndForget(_logger);

            _hadElevenLabsCredentials = _elevenLabsCredentialsStore.TryReadCredentials(out _initialElevenLabsCredentials);
            CreateElevenLabsAccountViewModel().FireAndForget(_logger);

            UpdateStoreProducts();
        }

        public string StoreAvailabilityMessage
        {
            get => _storeAvailabilityMessage;
            // Each setter here compares with Equals and returns early, so assigning the same value
            // raises no PropertyChanged.
            private set
            {
                if (Equals(_storeAvailabilityMessage, value)) return;
                _storeAvailabilityMessage = value;
                RaisePropertyChanged(() => StoreAvailabilityMessage);
            }
        }

        public StoreProductViewModel SpeechProductViewModel
        {
            get => _speechProductViewModel;
            private set
            {
                if (Equals(_speechProductViewModel, value)) return;
                _speechProductViewModel = value;
                RaisePropertyChanged(() => SpeechProductViewModel);
            }
        }

        public VoiceAccountViewModel WelderiaMovAccountViewModel
        {
            get => _welderiaMovAccountViewModel;
            private set
            {
                if (Equals(_welderiaMovAccountViewModel, value)) return;
                _welderiaMovAccountViewModel = value;
                RaisePropertyChanged(() => WelderiaMovAccountViewModel);
            }
        }

        public VoiceAccountViewModel ElevenLabsAccountViewModel
        {
            get => _elevenLabsAccountViewModel;
            private set
            {
                if (Equals(_elevenLabsAccountViewModel, value)) return;
                _elevenLabsAccountViewModel = value;
                RaisePropertyChanged(() => ElevenLabsAccountViewModel);
            }
        }

        /// <summary>
        /// Set to true at the end of UpdateStoreProducts whether or not the store could be shown.
        /// </summary>
        public bool ProductsLoaded
        {
            get => _productsLoaded;
            private set
            {
                if (_productsLoaded == value) return;
                _productsLoaded = value;
                RaisePropertyChanged(() => ProductsLoaded);
            }
        }



        /// <summary>
        /// True if either account's credentials differ from the snapshot or a product state event
        /// arrived. The out value covers Welderia alone and is always assigned, because that check
        /// runs first.
        /// </summary>
        public bool DidAvailableVoiceEnginesChange(out bool welderiaMovAccountChanged)
        {
            bool DidWelderiaMovAccountChange()
            {
                // Worked case: with credentials at construction and none now, gotCredentials is
                // false, differs from true and the method returns true without comparing values.
                var gotCredentials = _credentialsStore.TryReadCredentials(_welderiaMovClient.Identifier, out Credentials currentCredentials);

                if (_hadWelderiaCredentials != gotCredentials)
                {
                    return true;
                }

                // Reached only when both reads agree; for example, the same username with a new
                // password makes AreCredentialsEqual return false and this check report a change.
                if (!SnapUtils.SafeEqualityCheck(_initialWelderiaCredentials, currentCredentials, AreCredentialsEqual))
                {
                    return true;
                }

                // no change found above
                return false;

                // Ordinal comparison, so a difference in letter case alone, such as "Bob" versus
                // "bob", counts as a change.
                static bool AreCredentialsEqual(Credentials first, Credentials second)
                {
                    if (!string.Equals(first.Username, second.Username, StringComparison.Ordinal))
                    {
                        return false;
                    }

                    if (!string.Equals(first.Password, second.Password, StringComparison.Ordinal))
                    {
                        return false;
                    }

                    // everything matched after comparison
                    return true;
                }
            }

            bool DidElevenLabsApiKeyChange()
            {
                // The snapshot came from the parameterless TryReadCredentials, while this read
                // goes through ICredentialsStore keyed by the store's Identifier.
                var gotCredentials = ((ICredentialsStore)_elevenLabsCredentialsStore).TryReadCredentials(_elevenLabsCredentialsStore.Identifier, out Credentials currentCredentials);

                if (_hadElevenLabsCredentials != gotCredentials)
                {
                    return true;
                }

                if (!SnapUtils.SafeEqualityCheck(_initialElevenLabsCredentials, currentCredentials, AreCredentialsEqual))
                {
                    return true;
                }

                // no change found above
                return false;

                static bool AreCredentialsEqual(Credentials first, Credentials second)
                {
                    if (!string.Equals(first.Username, second.Username, StringComparison.Ordinal))
                    {
                        return false;
                    }

                    if (!string.Equals(first.Password, second.Password, StringComparison.Ordinal))
                    {
                        return false;
                    }

                    // everything matched after comparison
                    return true;
                }
            }

            welderiaMovAccountChanged = DidWelderiaMovAccountChange();
            // Short-circuits: when Welderia changed, the ElevenLabs check is skipped.
            return welderiaMovAccountChanged ||
                   DidElevenLabsApiKeyChange() ||
                   _snapProductStateChanged; // for now, since we don't need to figure it out but just show the processing page, we can rely on product state changed
        }

        public override void Localize()
        {
            base.Localize();

            // Set after base.Localize so these values are the last ones this method assigns.
            Title = Locale.Strings.PurchaseVoicesHeader2;
            CloseButtonText = Locale.Strings.GenericDone;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first keeps OnSnapProductStateChanged from running while the
                // children are disposed.
                var productManager = Ioc.CoreIoc.Provider.Resolve<ISnapProductManager>();
                productManager.SnapProductEnabled -= OnSnapProductStateChanged;

                // The null-conditional covers the case where the asynchronous creation has not yet
                // assigned this property; setting null also raises PropertyChanged.
                WelderiaMovAccountViewModel?.Dispose();
                WelderiaMovAccountViewModel = null;

                ElevenLabsAccountViewModel?.Dispose();
                ElevenLabsAccountViewModel = null;

                SpeechProductViewModel?.Dispose();
                SpeechProductViewModel = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns null for every product type; the only product view model here is built in
        /// UpdateStoreProducts.
        /// </summary>
        protected override StoreProductViewModel FactoryProductViewModel(SnapAppStoreProductType product)
        {
            return null;
        }

        private async Task CreateWelderiaMovAccountViewModel()
        {
            // Awaited before construction; when IsClosed is true, the delegate receives a function
            // returning false and no website command is attached.
            var isClosed = await BritezaDeviceHelper.IsClosed();
            WelderiaMovAccountViewModel = new VoiceAccountViewModel(_credentialsStore,
                                                                   _welderiaMovClient.Identifier,
                                                                   new WelderiaMovVoiceAccountCredentialsDelegate(() => !isClosed),
                                                                   Ioc.CoreIoc.Provider.Resolve<IResourceService>().GetImage("welderia_mov_account.png"),
                                                                   "WelderiaMovDisplayName",
                                                                   "WelderiaMovDescription",
                                                                   !isClosed ? new MvxCommand(LaunchWelderiaMovWebsite) : null);
        }

        private async Task CreateElevenLabsAccountViewModel()
        {
            var isClosed = await BritezaDeviceHelper.IsClosed();
            // Unlike the Welderia entry, the credentials delegate is the resolved ElevenLabs one
            // and does not depend on isClosed; only the website command does.
            ElevenLabsAccountViewModel = new VoiceAccountViewModel(_elevenLabsCredentialsStore,
                                                                   _elevenLabsCredentialsStore.Identifier,
                                                                   _elevenLabsCredentialsDelegate,
                                                                   Ioc.CoreIoc.Provider.Resolve<IResourceService>().GetImage("elevenlabs-symbol.png"),
                                                                   "ElevenLabsAccountDisplayName",
                                                                   "ElevenLabsAccountDescription",
                                                                   !isClosed ? new MvxCommand(LaunchElevenLabsWebsite) : null);
        }

        private void UpdateStoreProducts()
        {
            var snapStore = Ioc.CoreIoc.Provider.Resolve<SnapAppStore>();
            // When the store cannot be shown, SpeechProductViewModel is left unassigned and only
            // the restriction message is displayed.
            if (!snapStore.CanShowStore)
            {
                StoreAvailabilityMessage = Locale.Strings.StoreAccessRestricted;
            }
            else
            {
                // Clears any earlier restriction message so it does not remain visible.
                StoreAvailabilityMessage = "";

                var deviceInfo = Ioc.CoreIoc.Provider.Resolve<IDevice>().GetInfo();
                var nameKey = "SpeechSubscriptionName";
                var infoKey = "SpeechSubscriptionDescription";
                // By default both the name and the description are hidden.
                var hideName = true;
                var hideInfo = true;

                // mobile shows special copy
                if (deviceInfo.OperatingSystem == Briteza.Device.OperatingSystem.iOS)
                {
                    nameKey = "SpeakingPurchaseName";
                    infoKey = "SpeakingActivationKeyDescription";
                    // On iOS the name stays hidden and only the description is shown, using
                    // different text keys.
                    hideName = true;
                    hideInfo = false;
                }

                SpeechProductViewModel = new StoreProductViewModel(SnapAppStoreProductType.SpeechSubscriptionMonthly,
                                                                   Ioc.CoreIoc.Provider.Resolve<IResourceService>().GetImage("CoreFirstLogo.png"),
                                                                   nameKey,
                                                                   infoKey,
                                                                   hideName,
                                                                   hideInfo);
            }

            // Set in both branches, so it signals that loading finished, not that a product
            // exists.
            ProductsLoaded = true;
        }

        /// <summary>
        /// The product info is ignored; any enable event counts as a change.
        /// </summary>
        private void OnSnapProductStateChanged(SnapProductInfo productInfo)
        {
            _snapProductStateChanged = true;
        }

        private void LaunchWelderiaMovWebsite()
        {
            // Started without awaiting; the command returns before the launch finishes.
            Ioc.CoreIoc.Provider.Resolve<SnapApplication>().LaunchStaticUri(SnapStaticUri.WelderiaMovAccount).FireAndForget();
        }

        private void LaunchElevenLabsWebsite()
        {
            Ioc.CoreIoc.Provider.Resolve<SnapApplication>().LaunchStaticUri(SnapStaticUri.ElevenLabsApiKey).FireAndForget();
        }
    }
}
