/*
 * Drives the wizard page where the user picks a page-set category. The constructor turns each
 * grouping into an item whose callback sets SelectedCategory, and sorts the items so categories
 * with page sets in the chosen language come first. It then restores any preselected category by
 * matching its Category value. Selecting an item clears the previous item's flag, enables Next and
 * rebuilds the combined description. A subscription to the product manager keeps every item's
 * shopping-cart flag current, and it is released in UnconventionalDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class NewUserWizardPageSetCategoryViewModel : NewUserWizardPageViewModelBase
    {
        private static readonly UserCommunicationTypeValueConverter _communicationTypeValueConverter = new UserCommunicationTypeValueConverter();

        private readonly NewUserWizardProductManager _productManager;
        private readonly ILanguageDisplayNameProvider _languageDisplayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
        private readonly IResourceService _resourceService;

        private string _instructionText;
        private NewUserWizardPageSetCategoryItem _selectedCategory;
        private UserCommunicationType _selectedCommunicationType;
        private System.Globalization.CultureInfo _selectedLanguage;
        private IEnumerable<NewUserWizardPageSetCategoryItem> _categoryOptions;
        private string _descriptionText;

        public NewUserWizardPageSetCategoryViewModel(
            NewUserWizardViewModel parentViewModel,
            IEnumerable<NewUserWizardPageSetCategoryGrouping> pageSetCategories,
            NewUserWizardPageSetCategoryGrouping selectedCategory,
            System.Globalization.CultureInfo selectedLanguage,
            UserCommunicationType selectedCommunicationType)
            : base(parentViewModel, "SelectAPageSet", null)
        {
            _selectedLanguage = selectedLanguage;
            _selectedCommunicationType = selectedCommunicationType;

            _productManager = parentViewModel.ProductManager;
            // This handler is removed only in UnconventionalDispose. Until then the product
            // manager keeps a reference to this page.
            _productManager.ProductStateChanged += OnProductStateChanged;

            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            ShoppingCartImage = _resourceService.GetImage("shopping_cart_dark.emf");
            CheckmarkImage = _resourceService.GetImage("checkmark_green.emf");

            // ToList materializes the items once. A lazy Select would create new item instances on
            // each enumeration, so Localize, UpdateShowShoppingCart and the selected item would
            // refer to different objects.
            CategoryOptions = pageSetCategories
                .Select(cat => CreateCategoryItem(cat))
                .OrderBy(
                    cat => cat,
                    new PageSetCategoryComparer(_selectedLanguage))
                .ToList();
            // Matching is by Category value, not by reference. If no item matches, FirstOrDefault
            // returns null and the setter returns early, because the current value is already
            // null.
            if (selectedCategory != null)
            {
                SelectedCategory = CategoryOptions.FirstOrDefault(cat => cat.Category == selectedCategory.Category);
            }

            // CategoryOptions must be assigned first, because Localize iterates it. The items
            // localized themselves when constructed.
            Localize();
        }

        public override NewUserWizardPageType PageType => NewUserWizardPageType.PageSetCategory;

        public string InstructionText { get { return _instructionText; } private set { if (string.Equals(_instructionText, value, StringComparison.Ordinal)) return; _instructionText = value; this.RaisePropertyChanged(() => InstructionText); } }

        public IEnumerable<NewUserWizardPageSetCategoryItem> CategoryOptions { get { return _categoryOptions; } private set { if (Equals(_categoryOptions, value)) return; _categoryOptions = value; this.RaisePropertyChanged(() => CategoryOptions); } }

        public NewUserWizardPageSetCategoryItem SelectedCategory
        {
            get { return _selectedCategory; }
            private set
            {
                // The old item is cleared before the new one is flagged, so at most one item in
                // the list shows as selected.
                if (ReferenceEquals(_selectedCategory, value)) return;
                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = false;
                }
                _selectedCategory = value;
                this.RaisePropertyChanged(() => SelectedCategory);

                if (_selectedCategory != null)
                {
                    _selectedCategory.IsSelected = true;
                }
                // Next stays usable only while some category is chosen. Setting null disables it
                // and clears the description.
                NextEnabled = _selectedCategory != null;
                UpdateDescriptionText();
            }
        }

        public string DescriptionText { get { return _descriptionText; } private set { if (string.Equals(_descriptionText, value, StringComparison.Ordinal)) return; _descriptionText = value; this.RaisePropertyChanged(() => DescriptionText); } }

        public IBritezaImage ShoppingCartImage { get; }
        public IBritezaImage CheckmarkImage { get; }

        public override void Localize()
        {
            base.Localize();

            UpdateInstructionText();
            foreach (NewUserWizardPageSetCategoryItem characterSet in CategoryOptions)
            {
                characterSet.Localize();
            }

            // This runs after the items are relocalized, because the description is built from
            // their TitleText and DescriptionText.
            UpdateDescriptionText();
        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                _productManager.ProductStateChanged -= OnProductStateChanged;
            }
            base.UnconventionalDispose(disposing);
        }

        private void UpdateInstructionText()
        {
            string userCommType = (string)_communicationTypeValueConverter.Convert(_selectedCommunicationType, typeof(string), null, Locale.Strings.Culture);

            // The format gets two arguments: the language display name and the converted
            // communication type. The selected culture's Name is passed as both arguments of the
            // display-name lookup.
            InstructionText = string.Format(
                Locale.Strings.SelectPageSetInstructionsFormat,
                _languageDisplayNameProvider.GetDisplayNameForTargetLanguage(_selectedLanguage.Name, _selectedLanguage.Name),
                userCommType);
        }

        private void UpdateDescriptionText()
        {
            if (_selectedCategory == null)
            {
                DescriptionText = null;
                return;
            }
            // For example, title "Alphabet" and description "Letters" give "Alphabet: Letters".
            DescriptionText = _selectedCategory.TitleText + ": " + _selectedCategory.DescriptionText;
        }

        private NewUserWizardPageSetCategoryItem CreateCategoryItem(NewUserWizardPageSetCategoryGrouping grouping)
        {
            bool showShoppingCart = ShouldShowShoppingCartImage(grouping.Product);
            IBritezaImage image = GetScreenshot(grouping);
            return new NewUserWizardPageSetCategoryItem(grouping, image, showShoppingCart, item => SelectedCategory = item);
        }

        private IBritezaImage GetScreenshot(NewUserWizardPageSetCategoryGrouping grouping)
        {
            // The enum name is used in the filename. For Alphabet under en-US this gives
            // "Alphabet_en.png". The two overrides below test different categories, so at most one
            // of them applies.
            string filename = $"{grouping.Category}_{_selectedLanguage.TwoLetterISOLanguageName}.png";
            if (grouping.Category == PageSetCategory.CommunicationPageSetGeneral)
            {
                filename = $"{grouping.Category}_{_selectedCommunicationType}_{_selectedLanguage.TwoLetterISOLanguageName}.png";
            }
            if (grouping.Category == PageSetCategory.Alphabet && _selectedLanguage.TwoLetterISOLanguageName.Equals("es", StringComparison.InvariantCultureIgnoreCase))
            {
                // For Spanish the full culture name replaces the two-letter code, so es-MX yields
                // "Alphabet_es-MX.png".
                filename = $"{grouping.Category}_{_selectedLanguage.Name}.png";
            }

            var image = _resourceService.GetImage(filename);

            return image;
        }

        private void UpdateShowShoppingCart()
        {
            foreach (NewUserWizardPageSetCategoryItem item in CategoryOptions)
            {
                item.ShowShoppingCart = ShouldShowShoppingCartImage(item.Product);
            }
        }

        private bool ShouldShowShoppingCartImage(SnapProduct product)
        {
            // A grouping with no product never shows the cart. Any other product shows it while
            // the manager reports it as not enabled.
            return product != SnapProduct.None && !_productManager.IsEnabled(product);
        }

        private void OnProductStateChanged(object sender, EventArgs e)
        {
            // Every item is recomputed, because the event arguments do not say which product
            // changed.
            UpdateShowShoppingCart();
        }

        private class PageSetCategoryComparer : IComparer<NewUserWizardPageSetCategoryItem>
        {
            private readonly string _selectedLanguageIsoKey;

            public PageSetCategoryComparer(System.Globalization.CultureInfo selectedLanguage)
            {
                // The key is computed once per comparer, not once per comparison.
                _selectedLanguageIsoKey = Briteza.LanguageModel.Core.LanguageUtilities.ConformToIso(selectedLanguage.Name);
            }

            public int Compare(NewUserWizardPageSetCategoryItem x, NewUserWizardPageSetCategoryItem y)
            {
                // Each page set must list at least one language code, or the [0] indexer throws.
                // Only whether a count is zero affects the order.
                int xSelectedLanguageCount = x.PageSets.Where(
                    ps => string.Equals(ps.Metadata.OrderedLanguageCodes[0], _selectedLanguageIsoKey, StringComparison.OrdinalIgnoreCase)).Count();
                int ySelectedLanguageCount = y.PageSets.Where(
                    ps => string.Equals(ps.Metadata.OrderedLanguageCodes[0], _selectedLanguageIsoKey, StringComparison.OrdinalIgnoreCase)).Count();
                // An item with at least one page set whose first language matches the key sorts
                // ahead of an item with none.
                if (xSelectedLanguageCount > 0 && ySelectedLanguageCount == 0)
                {
                    return -1;
                }
                else if (ySelectedLanguageCount > 0 && xSelectedLanguageCount == 0)
                {
                    return 1;
                }
                // Ties fall back to the numeric enum value. For example, x = 3 and y = 5 return
                // -2, so x comes first.
                return (int)x.Category - (int)y.Category;
            }
        }
    }
}
