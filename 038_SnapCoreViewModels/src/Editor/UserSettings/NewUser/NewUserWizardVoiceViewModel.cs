/*
 * Runs the voice-selection page of the new-user wizard, pushing every filter choice into a
 * NewUserWizardVoiceTableViewModel that holds the actual filters, voice list and current
 * additional voice engine. Gender and Age read and write straight through that table, and
 * ShowAllVoices is derived from them rather than stored. Changing any filter stops preview
 * playback and clears SelectedVoice, which sets NextEnabled and calls the caller's callback.
 * Purchases go through ShowVoiceEnginePurchaseDialog, started from the buy command or by the
 * table, and a completed purchase makes the table reload voice licenses; product-manager state
 * events do the same while no dialog is open. Localized texts are rebuilt in Localize and whenever
 * the fetch state or the current engine changes, and disposal unsubscribes and disposes every
 * child view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Commands;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Briteza.Device;
using Briteza.Tts;
using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    /// Converts a <see cref="VoiceLicenseFilter"/> to localized string.
    /// </summary>
    public class VoiceLicenseFilterValueConverter : MvxEnumValueConverter<VoiceLicenseFilter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VoiceLicenseFilterValueConverter()
        {
        }
    }

    /// <summary>
    /// View model for the voice selection page of the New User Wizard page set.
    /// </summary>
    public sealed class NewUserWizardVoiceViewModel : NewUserWizardPageViewModelBase
    {
        #region Members

        /// <summary>
        /// May be null, so it is called with ?. after each actual change of SelectedVoice, once
        /// NextEnabled has been updated.
        /// </summary>
        private readonly Action _onSelectionChanged;
        /// <summary>
        /// Read once at construction; Android selects the subscribe button title and purchase
        /// instructions, every other system selects the activation texts.
        /// </summary>
        private readonly OperatingSystem _os;

        /// <summary>
        /// Responsible for determining product availabilities and product state
        /// </summary>
        private readonly NewUserWizardProductManager _productManager;

        /// <summary>
        /// StopSpeaking is called on every filter change, on navigating away and on dispose, so a
        /// preview never outlives the list it came from.
        /// </summary>
        private readonly IVoicePreviewService _voicePreviewService;
        /// <summary>
        /// Starts at Retrieving, so the first Localize shows the gathering-voices info text until
        /// the table reports another state through the callback given to it in the constructor.
        /// </summary>
        private DownloadableItemFetchState _downloadableVoiceStatus = DownloadableItemFetchState.Retrieving;
        private EnumItem<VoiceLicenseFilter> _selectedLicenseFilter;
        private NewUserWizardVoiceItem _selectedVoice;
        /// <summary>
        /// Non-null only while a purchase dialog is open; OnProductStateChanged checks this to
        /// avoid a second license refresh during that time.
        /// </summary>
        private VoiceEngineProductDialogViewModel _voiceEngineDialogViewModel;
        /// <summary>
        /// Keeps the weak subscription to the table's engine property; disposed before the table
        /// itself in UnconventionalDispose.
        /// </summary>
        private IDisposable _voiceEngineSubscription;

        private string _voicePromptText;
        private string _purchaseInstructions;
        private string _buyButtonMainText;
        private RadioButtonGroupViewModel _showAllViewModel;
        private RadioButtonGroupViewModel _genderSelectionViewModel;
        private RadioButtonGroupViewModel _ageSelectionViewModel;
        private NewUserWizardVoiceTableViewModel _voiceSelectionViewModel;
        private string _infoText;
        private string _errorText;

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="parentWizard">Parent wizard</param>
        /// <param name="pageSetDescriptor">Page set descriptor of this page</param>
        /// <param name="onSelectionChanged">Invoked when the selected voice changes. Note that this
        /// is invoked before the items of the voice table are refreshed to reflect the selection change.</param>
        public NewUserWizardVoiceViewModel(NewUserWizardViewModel parentWizard, 
            IPageSetDescriptor pageSetDescriptor, Action onSelectionChanged)
            : base(parentWizard)
        {
            _os = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
            _productManager = parentWizard.ProductManager;
            // The product manager comes from the parent wizard, so this handler is removed in
            // UnconventionalDispose; by .NET event rules the manager otherwise keeps a reference
            // to this page.
            _productManager.ProductStateChanged += OnProductStateChanged;
            _onSelectionChanged = onSelectionChanged;

            _voicePreviewService = CoreIoc.Provider.Resolve<IVoicePreviewService>();

            // One EnumItem per VoiceLicenseFilter value, in the order Enum.GetValues returns them;
            // the constructor later selects the first of these.
            LicenseFilterOptions = ((VoiceLicenseFilter[])Enum.GetValues(typeof(VoiceLicenseFilter)))
                .Select(e => new EnumItem<VoiceLicenseFilter>(e)).ToList();

            // The show-all group offers only the On value; choosing it clears both gender and age
            // through the ShowAllVoices setter.
            ShowAllViewModel = new RadioButtonGroupViewModel(this, nameof(ShowAllVoices), new Enum[]
                {
                    ShowAll.On
                })
            {
                DotBackgroundColor = BritezaColors.Frost,
                SelectedButtonColor = BritezaColors.HulkGreen,
                ItemTextColor = BritezaColors.Space
            };

            // Unknown is left out of the choices because Unknown means no gender filter, which is
            // reached only through the show-all toggle.
            GenderSelectionViewModel = new RadioButtonGroupViewModel(this, nameof(Gender), GetAvailableVoiceGenders())
            {
                DotBackgroundColor = BritezaColors.Frost,
                SelectedButtonColor = BritezaColors.HulkGreen,
                ItemTextColor = BritezaColors.Space
            };

            // Both Unknown and Child are left out of the age choices, so a child age filter can't
            // be picked on this page.
            AgeSelectionViewModel = new RadioButtonGroupViewModel(this, nameof(Age), GetAvailableVoiceAges())
            {
                DotBackgroundColor = BritezaColors.Frost,
                SelectedButtonColor = BritezaColors.HulkGreen,
                ItemTextColor = BritezaColors.Space
            };

            BuyAdditionalVoicesCommand = new MvxCommand(() =>
            {
                // No voice is passed, so after a purchase started from this button the table
                // refreshes licenses without selecting a particular voice.
                ShowVoiceEnginePurchaseDialog(null);
            });

            // The table must exist before LicenseFilter is set and before Localize runs, since
            // both dereference VoiceSelectionViewModel without a null check; the lambda turns the
            // table's fetch-state reports into DownloadableVoiceStatus changes.
            VoiceSelectionViewModel
                = new NewUserWizardVoiceTableViewModel(this, nameof(SelectedVoice), pageSetDescriptor,
                    newState => DownloadableVoiceStatus = newState,
                    ShowVoiceEnginePurchaseDialog, IsVoiceEngineProductLicensed);

            // Recomputes the purchase instructions whenever the table's
            // CurrentAdditionalVoiceEngine changes, so the engine name in the text follows the
            // table.
            _voiceEngineSubscription = VoiceSelectionViewModel.SafeWeakSubscribe<SnapProduct>(
                nameof(VoiceSelectionViewModel.CurrentAdditionalVoiceEngine), OnCurrentAdditionalVoiceEngineChanged);

            // _selectedLicenseFilter is still null here, so the setter takes its full branch: it
            // marks the item selected, pushes the value to the table and clears SelectedVoice.
            LicenseFilter = LicenseFilterOptions.First();

            // Runs last because it reads _os and the table's current engine, both set above.
            Localize();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Descriptor for the pages to be navigated to as part of obtaining a new
        /// voice in the event that the user chooses to add another voice via the first page.
        /// May be null, in which case the user will be taken directly to the Share page.
        /// </summary>
        public IPageSetDescriptor PageSetDescriptor
        {
            // No backing field here; the descriptor lives on the table, so the value stays in one
            // place.
            get => VoiceSelectionViewModel.PageSetDescriptor;
            set
            {
                // Equality check prevents a redundant notification when the same descriptor is
                // assigned again.
                if (Equals(PageSetDescriptor, value)) return;
                VoiceSelectionViewModel.PageSetDescriptor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Page type
        /// </summary>
        public override NewUserWizardPageType PageType => NewUserWizardPageType.Voice;

        /// <summary>
        /// Prompt string explains user what to do on the voice page
        /// </summary>
        public string VoicePromptText
        {
            get => _voicePromptText;
            private set
            {
                // Ordinal comparison skips the notification when Localize produces the same text
                // again.
                if (string.Equals(_voicePromptText, value, StringComparison.Ordinal)) return;
                _voicePromptText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Prompt string explains voice product purchase steps to the user
        /// </summary>
        public string PurchaseInstructions
        {
            get => _purchaseInstructions;
            private set
            {
                if (string.Equals(_purchaseInstructions, value, StringComparison.Ordinal)) return;
                _purchaseInstructions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True if "more voices" purchase activation instructions should be shown.
        /// </summary>
        public bool ShowAdditionalVoicesInstructions 
            => VoiceSelectionViewModel != null 
               && VoiceSelectionViewModel.ShowLicenseFilter 
               && VoiceSelectionViewModel.LicenseFilter == VoiceLicenseFilter.Additional;

        /// <summary>
        /// License filter options
        /// </summary>
        public IEnumerable<EnumItem<VoiceLicenseFilter>> LicenseFilterOptions { get; }

        /// <summary>
        /// True if the buy button should be shown.
        /// </summary>
        public bool ShowBuyButton => ShowAdditionalVoicesInstructions;

        /// <summary>
        /// Label of the buy button
        /// </summary>
        public string BuyButtonMainText
        {
            get => _buyButtonMainText;
            private set
            {
                if (string.Equals(_buyButtonMainText, value, StringComparison.Ordinal)) return;
                _buyButtonMainText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Invokes Voice Engine product dialog
        /// </summary>
        public IMvxCommand BuyAdditionalVoicesCommand { get; }

        /// <summary>
        /// License filter of the voice engine
        /// </summary>
        public EnumItem<VoiceLicenseFilter> LicenseFilter
        {
            get => _selectedLicenseFilter;
            set
            {
                // Reference comparison: only a different EnumItem instance triggers the selection
                // swap, playback stop and voice reset.
                if (!ReferenceEquals(_selectedLicenseFilter, value))
                {
                    // Exactly one option carries IsSelected at a time; the previous item is
                    // cleared before the new one is marked.
                    if (_selectedLicenseFilter != null) _selectedLicenseFilter.IsSelected = false;
                    _selectedLicenseFilter = value;
                    if (_selectedLicenseFilter != null) _selectedLicenseFilter.IsSelected = true;
                    // The table's LicenseFilter drives ShowAdditionalVoicesInstructions and
                    // ShowBuyButton, hence the two notifications after this.
                    VoiceSelectionViewModel.LicenseFilter = _selectedLicenseFilter.Value;
                    _voicePreviewService.StopSpeaking();
                    SelectedVoice = null;
                    RaisePropertyChanged(nameof(ShowAdditionalVoicesInstructions));
                    RaisePropertyChanged(nameof(ShowBuyButton));
                }

                // Raised on every set, even when the same item is assigned again.
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// View model for "show all voices toggle" radio button group
        /// </summary>
        public RadioButtonGroupViewModel ShowAllViewModel
        {
            get => _showAllViewModel;
            private set
            {
                if (Equals(_showAllViewModel, value)) return;
                _showAllViewModel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// For configuring voice gender and age to show all voices
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public ShowAll ShowAllVoices
        {
            get
            {
                // Derived from the table's filters: for example Gender Female with Age Unknown
                // gives Off, and only Unknown for both gives On.
                if (Gender != VoiceGender.Unknown || Age != VoiceAge.Unknown) return ShowAll.Off;
                return ShowAll.On;
            }

            set
            {
                // Setting Off changes nothing, because the value is derived; Off appears only once
                // a gender or an age is chosen.
                if (value == ShowAll.On)
                {
                    Gender = VoiceGender.Unknown;
                    Age = VoiceAge.Unknown;
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// View model for gender radio button group 
        /// </summary>
        public RadioButtonGroupViewModel GenderSelectionViewModel
        {
            get => _genderSelectionViewModel;
            private set
            {
                if (Equals(_genderSelectionViewModel, value)) return;
                _genderSelectionViewModel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gender filter.
        /// </summary>
        public VoiceGender Gender
        {
            // Falls back to Unknown when the table is null, which is the case after disposal.
            get => VoiceSelectionViewModel?.GenderFilter ?? VoiceGender.Unknown;
            set
            {
                // Early return keeps a repeated selection from stopping playback or clearing the
                // chosen voice.
                if (Gender == value) return;
                if (VoiceSelectionViewModel != null)
                {
                    VoiceSelectionViewModel.GenderFilter = value;
                    UpdateInfoText();
                    _voicePreviewService.StopSpeaking();
                }

                // The chosen voice is cleared even without a table, so NextEnabled turns false
                // whenever the gender filter changes.
                SelectedVoice = null;
                // ShowAllVoices depends on Gender, so it is notified along with it.
                RaisePropertyChanged(nameof(ShowAllVoices));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// View model for age group radio button group 
        /// </summary>
        public RadioButtonGroupViewModel AgeSelectionViewModel
        {
            get => _ageSelectionViewModel;
            private set
            {
                if (Equals(_ageSelectionViewModel, value)) return;
                _ageSelectionViewModel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Age filter.
        /// </summary>
        public VoiceAge Age
        {
            // Same fallback as Gender: Unknown whenever no table is present.
            get => VoiceSelectionViewModel?.AgeFilter ?? VoiceAge.Unknown;
            set
            {
                // Early return keeps a repeated age choice from stopping playback or clearing the
                // chosen voice.
                if (Age == value) return;
                if (VoiceSelectionViewModel != null)
                {
                    VoiceSelectionViewModel.AgeFilter = value;
                    UpdateInfoText();
                    _voicePreviewService.StopSpeaking();
                }

                // Clearing the voice disables Next until the user picks again from the refiltered
                // list.
                SelectedVoice = null;
                RaisePropertyChanged(nameof(ShowAllVoices));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// View model for voice selection table
        /// </summary>
        public NewUserWizardVoiceTableViewModel VoiceSelectionViewModel
        {
            get => _voiceSelectionViewModel;
            private set
            {
                if (Equals(_voiceSelectionViewModel, value)) return;
                _voiceSelectionViewModel = value;
                // PageSetDescriptor, Gender, Age and the visibility flags all read through the
                // table, so swapping or clearing it must notify each of them.
                RaisePropertyChanged(nameof(PageSetDescriptor));

                // Update all properties that forward to the table, just in case.
                RaisePropertyChanged(nameof(ShowAdditionalVoicesInstructions));
                RaisePropertyChanged(nameof(ShowBuyButton));
                RaisePropertyChanged(nameof(Gender));
                RaisePropertyChanged(nameof(ShowAllVoices));
                RaisePropertyChanged(nameof(Age));

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Selected voice
        /// </summary>
        public NewUserWizardVoiceItem SelectedVoice
        {
            get => _selectedVoice;
            set
            {
                // Equals guard means NextEnabled and the callback run only on a real change, not
                // when the same voice is reselected.
                if (Equals(_selectedVoice, value)) return;
                _selectedVoice = value;
                RaisePropertyChanged();
                // Next is enabled only while a voice is chosen; every filter change resets this to
                // false.
                NextEnabled = _selectedVoice != null;
                _onSelectionChanged?.Invoke();
            }
        }

        /// <summary>
        /// Downloadable voice retrieve status.
        /// See <see cref="DownloadableItemFetchState"/>.
        /// </summary>
        public DownloadableItemFetchState DownloadableVoiceStatus
        {
            get => _downloadableVoiceStatus;
            set
            {
                // Unchanged states return early, so the info and error texts are recomputed only
                // on a real transition.
                if (_downloadableVoiceStatus == value) return;
                _downloadableVoiceStatus = value;
                RaisePropertyChanged();
                // Both texts depend on the state: Retrieving gives info text, NoConnection gives
                // error text, and any other state clears both.
                UpdateInfoText();
                UpdateErrorText();
            }
        }

        /// <summary>
        /// Text presented when there is active downloadable voice query on-going
        /// </summary>
        public string InfoText
        {
            get => _infoText;
            private set
            {
                if (string.Equals(_infoText, value, StringComparison.Ordinal)) return;
                _infoText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Text indicates an error in downloadable voice update.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            private set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal)) return;
                _errorText = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Public methods

        /// <inheritdoc />
        public override void OnNavigatingFrom()
        {
            // Stop any current playback when navigating away.
            _voicePreviewService.StopSpeaking();
            // Playback is stopped before the base class handles navigation.
            base.OnNavigatingFrom();
        }

        /// <inheritdoc />
        public override void Localize()
        {
            base.Localize();

            VoicePromptText = Strings.UserVoicePrompt3;

            // Android shows the subscribe title; every other operating system shows the activate
            // title.
            BuyButtonMainText = _os == OperatingSystem.Android
                ? Strings.SubscribeTitle
                : Strings.ActivateTitle;

            // All derived texts are rebuilt here so they use the current language.
            UpdatePurchaseInstructions();
            UpdateInfoText();
            UpdateErrorText();
        }

        #endregion

        #region Non-public methods

        /// <inheritdoc/>
        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribed first so a late product-state event can't reach a table that is
                // about to be disposed.
                _productManager.ProductStateChanged -= OnProductStateChanged;

                _voicePreviewService.StopSpeaking();
                // Disposed before the table so the engine-change handler can't fire during table
                // teardown.
                _voiceEngineSubscription?.Dispose();
                _voiceEngineSubscription = null;
                VoiceSelectionViewModel?.Dispose();
                // Setting null raises the forwarding notifications, after which Gender and Age
                // report Unknown and ShowAdditionalVoicesInstructions reports false.
                VoiceSelectionViewModel = null;
                // The backing field is used directly, so no selection callback or NextEnabled
                // change runs during disposal.
                _selectedVoice?.Dispose();
                _selectedVoice = null;

                ShowAllViewModel?.Dispose();
                ShowAllViewModel = null;
                GenderSelectionViewModel?.Dispose();
                GenderSelectionViewModel = null;
                AgeSelectionViewModel?.Dispose();
                AgeSelectionViewModel = null;

                // A dialog that is still open at disposal is disposed here as well.
                _voiceEngineDialogViewModel?.Dispose();
                _voiceEngineDialogViewModel = null;
            }
            base.UnconventionalDispose(disposing);
        }

        private void UpdateInfoText()
        {
            // Without a table InfoText is left unchanged, so the method does nothing after
            // disposal.
            if (VoiceSelectionViewModel == null) return;
            InfoText = _downloadableVoiceStatus == DownloadableItemFetchState.Retrieving
                ? Strings.GatheringAvailableVoices
                : string.Empty;
        }

        private void UpdateErrorText()
        {
            // Only NoConnection counts as an error; Retrieving shows info text instead of an
            // error.
            var hasError = _downloadableVoiceStatus == DownloadableItemFetchState.NoConnection;
            ErrorText = hasError
                ? Strings.QuadaDorErrorCode_CheckConnection
                : string.Empty;
        }

        private void UpdatePurchaseInstructions()
        {
            // Any engine other than Welderia is named with the Nuance2 string.
            var voiceEngine = VoiceSelectionViewModel.CurrentAdditionalVoiceEngine == SnapProduct.Welderia
                ? Strings.Welderia
                : Strings.Nuance2;

            // For example, on Android with Welderia as the current engine the purchase format is
            // filled with the Welderia string; on other systems the activation-key format is used.
            PurchaseInstructions = string.Format(_os == OperatingSystem.Android
                ? Strings.VoiceProductPurchaseInfoFormat
                : Strings.VoiceProductActivationKeyInfoFormat, voiceEngine);
        }

        /// <summary>
        /// voiceToSelect is null when the buy button starts the flow and a voice item when the
        /// table starts it; it is passed on to the license refresh after a purchase.
        /// </summary>
        private void ShowVoiceEnginePurchaseDialog(NewUserWizardVoiceItem voiceToSelect)
        {
            var dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            // The dialog is built for the monthly speech subscription product and stored in the
            // field, so product-state events are ignored while it is open.
            _voiceEngineDialogViewModel = new VoiceEngineProductDialogViewModel(SnapAppStoreProductType.SpeechSubscriptionMonthly,
                result =>
                {
                    // The dialog is closed on any result; the checks below decide whether licenses
                    // must be refreshed.
                    dialogPresenter.CloseDialog(_voiceEngineDialogViewModel);

                    // Did we purchase or activate the product?
                    if (_voiceEngineDialogViewModel.StoreProductViewModel.ProductState == StoreProductState.Purchased)
                    {
                        // Only a Purchased state refreshes licenses, passing along the voice that
                        // opened the dialog, and updates the buy-related visibility.
                        VoiceSelectionViewModel.UpdateVoiceLicenses(voiceToSelect);
                        RaisePropertyChanged(nameof(ShowAdditionalVoicesInstructions));
                        RaisePropertyChanged(nameof(ShowBuyButton));
                    }

                    // Clearing the field lets OnProductStateChanged refresh licenses again for
                    // later product changes.
                    _voiceEngineDialogViewModel = null;
                });

            dialogPresenter.ShowDialog(new StandardDialogInfo(_voiceEngineDialogViewModel));
        }

        private void OnProductStateChanged(object sender, EventArgs e)
        {
            // While a dialog is open its own callback refreshes licenses with the right voice, so
            // this handler skips a second refresh with a null voice.
            if (_voiceEngineDialogViewModel == null)
            {
                VoiceSelectionViewModel.UpdateVoiceLicenses(null);
            }
        }

        private void OnCurrentAdditionalVoiceEngineChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for each notification of the table's current engine, re-reading it to rebuild
            // the engine name in the instructions.
            UpdatePurchaseInstructions();
        }

        private bool IsVoiceEngineProductLicensed(SnapProduct product)
        {
            // Products other than Nuance and Welderia are always treated as licensed, without
            // consulting the product manager.
            if (product is not SnapProduct.Nuance and not SnapProduct.Welderia) return true;
            // Nuance and Welderia depend on the product manager's enabled state for that product.
            return _productManager.IsEnabled(product);
        }

        private static IEnumerable<Enum> GetAvailableVoiceGenders()
        {
            // Cast to Enum because the radio button group takes plain Enum values; every gender
            // except Unknown is offered.
            return Enum.GetValues(typeof(VoiceGender)).Cast<Enum>().Where(x => (VoiceGender)x != VoiceGender.Unknown);
        }

        private static IEnumerable<Enum> GetAvailableVoiceAges()
        {
            // Same pattern as the gender list, with Child removed as well as Unknown.
            return Enum.GetValues(typeof(VoiceAge)).Cast<Enum>().Where(x => (VoiceAge)x != VoiceAge.Unknown && (VoiceAge)x != VoiceAge.Child);
        }
        #endregion
    }
}
