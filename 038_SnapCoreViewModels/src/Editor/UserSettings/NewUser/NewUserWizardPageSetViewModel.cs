/*
 * Drives the new-user wizard step where a page set is chosen from one category grouping. The
 * constructor builds one NewUserWizardPageSetItem per page set, marks each as needing purchase
 * when the product manager reports it unlicensed, sorts them with PageSetComparer and preselects
 * the requested page set. Selecting an item flows through SelectedPageSetItem into
 * SelectedPageSet, which enables Next and reports the choice through the parent wizard's callback.
 * Buy actions open a store dialog whose close callback re-reads licensing, and product-state
 * events from the shared product manager do the same until the page is disposed.
 */
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Editor.PageSet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.Access;
using Briteza.Device;
using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class NewUserWizardPageSetViewModel : NewUserWizardPageViewModelBase
    {
        /// <summary>
        /// Static, so one converter instance serves every page; Localize uses it to turn the
        /// grouping's category into the page title.
        /// </summary>
        private static readonly PageSetCategoryValueConverter _titleValueConverter = new PageSetCategoryValueConverter();
        private readonly NewUserWizardViewModel.OnPageSetChanged _pageSetChangedCallback;
        private readonly NewUserWizardProductManager _productManager;
        private readonly NewUserWizardPageSetCategoryGrouping _selectedCategoryGrouping;
        /// <summary>
        /// Resolved on first use rather than at construction, then reused for both showing and
        /// closing store dialogs.
        /// </summary>
        private readonly Lazy<IDialogPresenter> _dialogPresenter = new Lazy<IDialogPresenter>(() => CoreIoc.Provider.Resolve<IDialogPresenter>());
        private PageSetInfo _selectedPageSet;
        private NewUserWizardPageSetItem _selectedPageSetItem;
        private string _userName;
        private string _instructionText;
        private IEnumerable<NewUserWizardPageSetItem> _pageSetOptions;
        private PageSetDescriptionDialogViewModel _pageSetDescriptionDialogViewModel;
        private string _purchaseDescriptionText;
        private string _buyButtonMainText;
        private bool _showBuyButton;

        public NewUserWizardPageSetViewModel(NewUserWizardViewModel parentViewModel,
                                             NewUserWizardPageSetCategoryGrouping selectedCategoryGrouping,
                                             PageSetInfo selectedPageSet,
                                             CultureInfo selectedLanguage,
                                             AccessMethodType selectedAccessMethod,
                                             string userName,
                                             NewUserWizardViewModel.OnPageSetChanged onPageSetChanged) 
            : base(parentViewModel)
        {
            // May be null; SelectedPageSet invokes it null-conditionally.
            _pageSetChangedCallback = onPageSetChanged;

            _selectedCategoryGrouping = selectedCategoryGrouping;
            _userName = userName;
            // Read from the parent before InitializePageSetOptions runs, because building each
            // item queries IsPageSetLicensed.
            _productManager = parentViewModel.ProductManager;
            // The event now holds a delegate referencing this page; UnconventionalDispose removes
            // it.
            _productManager.ProductStateChanged += OnProductStateChanged;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            ShoppingCartImage = resourceService.GetImage("shopping_cart_dark.emf");
            InfoImage = resourceService.GetImage("info.emf");
            CheckmarkImage = resourceService.GetImage("checkmark_green.emf");

            // The page-level buy button opens the grouping's product with no item to select
            // afterwards, so a purchase made here only refreshes the buy flags.
            BuyCommand = new MvxCommand(() => ShowProductDialog(_selectedCategoryGrouping.Product));
            // PageSetOptions must be assigned before SelectPageSet and Localize, both of which
            // enumerate it. The lambda is what a licensed item's SelectCommand calls to become the
            // selection.
            PageSetOptions = InitializePageSetOptions(selectedCategoryGrouping.PageSets, selectedLanguage, selectedAccessMethod, item => SelectedPageSetItem = item);
            SelectPageSet(selectedPageSet);
            // True only when every option still needs purchase: two unlicensed items and one
            // licensed give false. An empty option list gives true, since All holds vacuously.
            ShowBuyButton = PageSetOptions.All(ps => ps.ShowBuy);

            // Runs last because Localize sets Title, which InstructionText and
            // PurchaseDescriptionText are built from, and relocalizes every item in
            // PageSetOptions.
            Localize();
        }

        public override NewUserWizardPageType PageType { get { return NewUserWizardPageType.PageSet; } }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _userName = value;
                RaisePropertyChanged(() => UserName);
                // The instruction text embeds the user name, so it is rebuilt on every accepted
                // change.
                UpdateInstructionText();
            }
        }

        public string InstructionText 
        { 
            get { return _instructionText;  }
            private set 
            { 
                if (string.Equals(_instructionText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _instructionText = value; 
                RaisePropertyChanged(() => InstructionText); 
            }
        }

        public IEnumerable<NewUserWizardPageSetItem> PageSetOptions
        { 
            get { return _pageSetOptions; }
            private set 
            {
                // For a list this is reference equality, so a newly built list raises a change
                // even when it holds the same items.
                if (Equals(_pageSetOptions, value))
                {
                    return;
                }
                _pageSetOptions = value; 
                RaisePropertyChanged(() => PageSetOptions); 
            }
        }
        
        /// <summary>
        /// Keeps the property weaver from adding its own equality guard, so assigning the same item
        /// again still runs the whole setter: the item is deselected and reselected, the change is
        /// raised and SelectedPageSet is re-applied.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public NewUserWizardPageSetItem SelectedPageSetItem
        {
            get { return _selectedPageSetItem; }
            private set
            {
                // Clearing the previous item first keeps at most one item marked as selected at a
                // time.
                if (_selectedPageSetItem != null)
                {
                    _selectedPageSetItem.IsSelected = false;
                }
                _selectedPageSetItem = value;
                RaisePropertyChanged(() => SelectedPageSetItem);
                if (_selectedPageSetItem != null)
                {
                    _selectedPageSetItem.IsSelected = true;
                }
                // A null item, as when SelectPageSet finds no matching option, maps to
                // PageSetInfo.Empty.
                SelectedPageSet = _selectedPageSetItem?.PageSet ?? PageSetInfo.Empty;
            }
        }

        public PageSetInfo SelectedPageSet
        {
            get { return _selectedPageSet; }
            private set
            {
                // Default equality for PageSetInfo decides whether anything changed; an equal
                // value skips NextEnabled and the parent callback.
                if (EqualityComparer<PageSetInfo>.Default.Equals(_selectedPageSet, value))
                {
                    return;
                }
                _selectedPageSet = value;
                RaisePropertyChanged(() => SelectedPageSet);
                // Next is enabled only for a page set that has a descriptor.
                NextEnabled = _selectedPageSet.Descriptor != null;
                
                // Reports each accepted change to the parent wizard, including a change to
                // PageSetInfo.Empty.
                _pageSetChangedCallback?.Invoke(_selectedPageSet);
            }
        }

        public PageSetDescriptionDialogViewModel PageSetDescriptionDialogViewModel
        {
            get { return _pageSetDescriptionDialogViewModel; }
            private set 
            {
                if (Equals(_pageSetDescriptionDialogViewModel, value))
                {
                    return;
                }
                _pageSetDescriptionDialogViewModel = value; 
                RaisePropertyChanged(() => PageSetDescriptionDialogViewModel); 
            }
        }

        public string PurchaseDescriptionText 
        { 
            get { return _purchaseDescriptionText; }
            private set 
            { 
                if (string.Equals(_purchaseDescriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _purchaseDescriptionText = value;
                RaisePropertyChanged(() => PurchaseDescriptionText); 
            }
        }

        public string BuyButtonMainText 
        { 
            get { return _buyButtonMainText; }
            private set 
            { 
                if (string.Equals(_buyButtonMainText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _buyButtonMainText = value; 
                RaisePropertyChanged(() => BuyButtonMainText); 
            }
        }

        public IMvxCommand BuyCommand { get; }

        public bool ShowBuyButton
        {
            get { return _showBuyButton; }
            private set
            {
                if (_showBuyButton == value)
                {
                    return;
                }
                _showBuyButton = value;
                RaisePropertyChanged(() => ShowBuyButton);
            }
        }

        public IBritezaImage CheckmarkImage { get; }

        public IBritezaImage ShoppingCartImage { get; }

        public IBritezaImage InfoImage { get; }

        public override void Localize()
        {
            base.Localize();

            // Title is set before the texts below because they format it into their strings.
            Title = (string)_titleValueConverter.Convert(_selectedCategoryGrouping.Category, typeof(string), null, Strings.Culture);

            var operatingSystem = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;

            // Android gets subscribe wording and the purchase info format; every other operating
            // system gets activation wording and the activation-key info format.
            BuyButtonMainText = operatingSystem == OperatingSystem.Android ? Strings.SubscribeTitle : Strings.ActivateTitle;

            PurchaseDescriptionText = string.Format(operatingSystem == OperatingSystem.Android
                                                          ? Strings.PageSetProductPurchaseInfoFormat
                                                          : Strings.PageSetProductActivationKeyInfoFormat,
                                                    Title);

            UpdateInstructionText();

            // Items store their display text when localized, so a culture change only reaches them
            // through this explicit call.
            foreach (var pageSetItem in PageSetOptions)
            {
                pageSetItem.Localize();
            }
        }

        public void SelectPageSet(PageSetInfo selectedPageSet)
        {
            // A page set without a descriptor leaves the current selection untouched. Otherwise
            // the first option with an equal descriptor is selected, or null when none matches,
            // which clears the selection.
            if (selectedPageSet.Descriptor != null)
            {
                SelectedPageSetItem = PageSetOptions.FirstOrDefault(ps => ps.PageSet.Descriptor.Equals(selectedPageSet.Descriptor));
            }
        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                // Detached only on an explicit dispose; while attached, the product manager's
                // event keeps this page reachable and keeps refreshing its buy flags.
                _productManager.ProductStateChanged -= OnProductStateChanged;
            }

            base.UnconventionalDispose(disposing);
        }

        /// <summary>
        /// Re-reads licensing for every option after a store dialog closes or the product state
        /// changes, and optionally selects the item the user tried to buy.
        /// </summary>
        private void UpdateShowBuyButton(NewUserWizardPageSetItem pageSetToSelect = null)
        {
            foreach (var pageSetItem in PageSetOptions)
            {
                // An item whose page set became licensed gets ShowBuy false, which also switches
                // its SelectCommand from buying to selecting.
                pageSetItem.ShowBuy = !_productManager.IsPageSetLicensed(pageSetItem.PageSet.Metadata);

                // The item is selected only once it is licensed; if it is still unlicensed, the
                // selection stays as it was.
                if (pageSetItem == pageSetToSelect &&
                    !pageSetItem.ShowBuy)
                {
                    SelectedPageSetItem = pageSetToSelect;
                }
            }
            // Recomputed after the flags above, with the same all-unlicensed rule as in the
            // constructor.
            ShowBuyButton = PageSetOptions.All(ps => ps.ShowBuy);
        }

        private void UpdateInstructionText()
        {
            InstructionText = string.Format(Strings.NewUserWizardSelectPageSetInstructionFormat, Title, _userName);
        }

        /// <summary>
        /// Builds the store dialog for the given product and shows it. Both dialog kinds close
        /// through a callback that first refreshes licensing, which may select
        /// pageSetToSelectIfLicensed, and then closes the dialog.
        /// </summary>
        private void ShowProductDialog(SnapProduct product, NewUserWizardPageSetItem pageSetToSelectIfLicensed = null)
        {
            ModalStoreViewModel storeDialog = null;
            // Metacom uses a premium-symbol product dialog; every other product uses the page-set
            // product dialog.
            if (product == SnapProduct.Metacom)
            {
                var operatignSystem = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;

                bool showingMetacomApiKeyDialog = false;
                bool showingSubscribeInfo = true;
                string holdUrl = "MetacomPurchaseNotificationText";
                // On iOS the dialog shows API key entry instead of subscription info and uses the
                // activation-key text key; other systems keep the purchase text key.
                if (operatignSystem == OperatingSystem.iOS)
                {
                    showingMetacomApiKeyDialog = true;
                    showingSubscribeInfo = false;
                    holdUrl = "MetacomActivationKeyNotificationText";
                }

                var premiumSymbolProductViewModel = new StoreProductViewModel
                (
                    SnapAppStoreProductType.MetacomPerpetual,
                    CoreIoc.Provider.Resolve<IResourceService>().GetImage("Metacom_Icon_White.png"),
                    "MetacomSymbolsName",
                    holdUrl,
                    showingMetacomApiKeyDialog,
                    showingSubscribeInfo
                );

                storeDialog = new PremiumSymbolProductDialogViewModel(premiumSymbolProductViewModel,
                                                                                                    false,
                                                                                                    false,
                                                                                                    result =>
                                                                                                    {
                                                                                                        // storeDialog is captured by the closure and read
                                                                                                        // when the callback runs, after the assignment below
                                                                                                        // has completed, so the dialog closed is this one.
                                                                                                        UpdateShowBuyButton(pageSetToSelectIfLicensed);
                                                                                                        _dialogPresenter.Value.CloseDialog(storeDialog);
                                                                                                    });
            }
            else
            {
                // Unlock maps to the Unlock store product; any other non-Metacom product opens the
                // page-set subscription product.
                storeDialog = new PageSetProductDialogViewModel(result =>
                                                                {
                                                                    UpdateShowBuyButton(pageSetToSelectIfLicensed);
                                                                    _dialogPresenter.Value.CloseDialog(storeDialog);
                                                                },
                                                               product == SnapProduct.Unlock ? SnapAppStoreProductType.Unlock : SnapAppStoreProductType.PageSetSubscription, false);
            }

            var dialogInfo = new StandardDialogInfo(storeDialog);
            _dialogPresenter.Value.ShowDialog(dialogInfo);
        }
        
        /// <summary>
        /// Creates one item per page set, each starting with ShowBuy set when its page set is
        /// unlicensed. Every page set must list at least one language code, since First throws on
        /// an empty sequence. Example: en_US becomes en-US and matches an en-US selection by
        /// ordinal comparison; if any page set's first code differs, every item shows its full
        /// display name.
        /// </summary>
        private IEnumerable<NewUserWizardPageSetItem> InitializePageSetOptions(
            IEnumerable<PageSetInfo> pageSets,
            CultureInfo selectedLanguage,
            AccessMethodType selectedAccessMethod,
            Action<NewUserWizardPageSetItem> onItemSelected)
        {
            // Full display names should only be used if one or more page sets do not
            // have the same primary language code as the currently selected language
            var showFullDisplayName = pageSets.Any
            (
                psi => !string.Equals
                (
                    psi.Metadata.OrderedLanguageCodes.First().Replace('_', '-'),
                    selectedLanguage.IetfLanguageTag
                )
            );

            // Select is deferred; items are created once, when SortPageSets calls ToList, so the
            // stored options and the item later held in SelectedPageSetItem are the same
            // instances.
            var pageSetItems = pageSets.Select
            (
                ps => new NewUserWizardPageSetItem
                (
                    ps,
                    !_productManager.IsPageSetLicensed(ps.Metadata),
                    showFullDisplayName,
                    OnBuySelected,
                    OnInfoSelected,
                    onItemSelected
                )
            );

            return SortPageSets(pageSetItems, selectedLanguage, selectedAccessMethod);
        }

        private IEnumerable<NewUserWizardPageSetItem> SortPageSets(IEnumerable<NewUserWizardPageSetItem> pageSetItems, 
                                                                   CultureInfo selectedLanguage,
                                                                   AccessMethodType selectedAccessMethod)
        {
            // OrderBy is a stable sort, so items the comparer ranks equal keep their input order;
            // ToList fixes the result so later enumerations reuse the same items.
            return pageSetItems.OrderBy(ps => ps, new PageSetComparer(selectedLanguage, selectedAccessMethod)).ToList();
        }

        private void OnBuySelected(NewUserWizardPageSetItem pageSetItem)
        {
            // A required product takes precedence; the recommended product is used only when the
            // required product is None.
            var productToShow = pageSetItem.PageSet.Metadata.RequiredProduct != SnapProduct.None
                                    ? pageSetItem.PageSet.Metadata.RequiredProduct
                                    : pageSetItem.PageSet.Metadata.RecommendedProduct;

            // Passing the item lets the dialog's close callback select it once it has become
            // licensed.
            ShowProductDialog(productToShow, pageSetItem);
        }

        private void OnInfoSelected(NewUserWizardPageSetItem pageSetItem)
        {
            // The dialog's close action sets this property back to null, raising another change.
            PageSetDescriptionDialogViewModel = new PageSetDescriptionDialogViewModel(pageSetItem.PageSet.Descriptor, () => PageSetDescriptionDialogViewModel = null);
        }

        private void OnProductStateChanged(object sender, EventArgs e)
        {
            // No item is selected here; only the buy flags and the page-level buy button are
            // refreshed.
            UpdateShowBuyButton(null);
        }

        /// <summary>
        /// Orders options by a chain of tie-breakers, each consulted only when all earlier ones
        /// return zero: selected access method, primary culture, language count, empty recommended
        /// access methods, PCS symbol type, then friendly name.
        /// </summary>
        private class PageSetComparer : IComparer<NewUserWizardPageSetItem>
        {
            private readonly CultureNameComparer _cultureComparer;
            private readonly AccessMethodType _selectedAccessMethod;

            public PageSetComparer(CultureInfo selectedLanguage, AccessMethodType selectedAccessMethod)
            {
                _cultureComparer = new CultureNameComparer(selectedLanguage);
                _selectedAccessMethod = selectedAccessMethod;
            }

            /// <summary>
            /// Culture ranking uses only OrderedLanguageCodes[0], so each page set needs at least
            /// one code here too.
            /// </summary>
            public int Compare(NewUserWizardPageSetItem pageSetA, NewUserWizardPageSetItem pageSetB)
            {
                // sort by access method
                int accessMethodCompareResult = CompareAccessMethods(pageSetA.PageSet.Metadata.RecommendedAccessMethods, pageSetB.PageSet.Metadata.RecommendedAccessMethods);
                if (accessMethodCompareResult != 0)
                {
                    return accessMethodCompareResult;
                }

                // sort by cultures
                int cultureCompareResult = _cultureComparer.Compare(pageSetA.PageSet.Metadata.OrderedLanguageCodes[0], pageSetB.PageSet.Metadata.OrderedLanguageCodes[0]);
                if (cultureCompareResult != 0)
                {
                    return cultureCompareResult;
                }

                // sort page sets by language count
                int languageCountCompareResult = CompareUnilingualLanguages(pageSetA.PageSet.Metadata.OrderedLanguageCodes, pageSetB.PageSet.Metadata.OrderedLanguageCodes);
                if (languageCountCompareResult != 0)
                {
                    return languageCountCompareResult;
                }

                // fall back to access method agnostic closed topic vocabularies
                int accessMethodAgnosticCompareResult = CompareAccessMethodAgnostic(pageSetA.PageSet.Metadata.RecommendedAccessMethods, pageSetB.PageSet.Metadata.RecommendedAccessMethods);
                if (accessMethodAgnosticCompareResult != 0)
                {
                    return accessMethodAgnosticCompareResult;
                }

                // prefer pictographic page sets to non-picto
                int symbolTypeCompareResult = CompareSymbolTypes(pageSetA.PageSet.Metadata.SymbolType, pageSetB.PageSet.Metadata.SymbolType);
                if (symbolTypeCompareResult != 0)
                {
                    return symbolTypeCompareResult;
                }

                // alphabetize remaining page sets
                return string.Compare(pageSetA.PageSet.Descriptor.FriendlyName, pageSetB.PageSet.Descriptor.FriendlyName, StringComparison.InvariantCulture);
            }

            /// <summary>
            /// Returns -1 when only X recommends the selected access method and 1 when only Y does;
            /// both or neither give 0.
            /// </summary>
            public int CompareAccessMethods(IEnumerable<AccessMethodType> accessMethodsX, IEnumerable<AccessMethodType> accessMethodsY)
            {
                List<AccessMethodType> xAccessMethods = accessMethodsX.ToList();
                List<AccessMethodType> yAccessMethods = accessMethodsY.ToList();
                if (xAccessMethods.Contains(_selectedAccessMethod) && !yAccessMethods.Contains(_selectedAccessMethod))
                {
                    return -1;
                }
                if (yAccessMethods.Contains(_selectedAccessMethod) && !xAccessMethods.Contains(_selectedAccessMethod))
                {
                    return 1;
                }
                return 0;
            }

            /// <summary>
            /// A page set with no recommended access methods sorts before one that has some: an
            /// empty list against a list holding any method gives -1.
            /// </summary>
            private int CompareAccessMethodAgnostic(IEnumerable<AccessMethodType> accessMethodsX, IEnumerable<AccessMethodType> accessMethodsY)
            {
                if (!accessMethodsX.Any() && accessMethodsY.Any())
                {
                    return -1;
                }
                if (accessMethodsX.Any() && !accessMethodsY.Any())
                {
                    return 1;
                }
                return 0;
            }

            /// <summary>
            /// Fewer language codes sort first, so a single-language page set precedes a bilingual
            /// one: lengths 1 and 2 give -1.
            /// </summary>
            public int CompareUnilingualLanguages(string[] orderedLanguageCodesX, string[] orderedLanguageCodesY)
            {
                if (orderedLanguageCodesX.Length < orderedLanguageCodesY.Length)
                {
                    return -1;
                }
                if (orderedLanguageCodesX.Length > orderedLanguageCodesY.Length)
                {
                    return 1;
                }
                return 0;
            }

            /// <summary>
            /// PCS page sets sort before any other symbol type; two non-PCS types tie.
            /// </summary>
            public static int CompareSymbolTypes(PageSetSymbolType symbolTypeX, PageSetSymbolType symbolTypeY)
            {
                if (symbolTypeX == PageSetSymbolType.PCS && symbolTypeY != PageSetSymbolType.PCS)
                {
                    return -1;
                }
                if (symbolTypeY == PageSetSymbolType.PCS && symbolTypeX != PageSetSymbolType.PCS)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
