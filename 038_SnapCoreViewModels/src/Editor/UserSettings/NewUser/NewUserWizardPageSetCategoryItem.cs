/*
 * Wraps one page-set category grouping as a bindable, selectable list item for the new-user
 * wizard. The constructor stores the grouping and builds a select command that hands this item to
 * the supplied callback. It then sets the preview image and shopping-cart flag, and fills the
 * title and description by running the category through a shared converter. Each setter raises
 * PropertyChanged only when the value really changes, so calling Localize again after a culture
 * switch notifies bindings only for texts that differ. Category, PageSets and Product are read
 * straight from the grouping.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class NewUserWizardPageSetCategoryItem : ILocalizable, INotifyPropertyChanged
    {
        /// <summary>
        /// One instance is shared by every item. It yields the title when given no parameter and
        /// the description when given the Description option.
        /// </summary>
        private static readonly PageSetCategoryValueConverter _titleValueConverter = new PageSetCategoryValueConverter();

        private readonly NewUserWizardPageSetCategoryGrouping _grouping;

        private string _titleText;

        private bool _isSelected;
        private string _descriptionText;
        private IBritezaImage _previewImage;
        private bool _showShoppingCart;

        public NewUserWizardPageSetCategoryItem(NewUserWizardPageSetCategoryGrouping grouping, IBritezaImage previewImage, bool showShoppingCart, System.Action<NewUserWizardPageSetCategoryItem> onSelected)
        {
            _grouping = grouping;
            // The command does not touch IsSelected itself; whoever receives the callback decides
            // the selection and sets the flag.
            SelectCommand = new MvxCommand(() => onSelected(this));
            PreviewImage = previewImage;
            ShowShoppingCart = showShoppingCart;

            // Must run after the grouping is stored, because Localize reads Category through it.
            Localize();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ordinal comparison means even a change in letter case counts as a new value and is
        /// announced.
        /// </summary>
        public string TitleText { get { return _titleText; } private set { if (string.Equals(_titleText, value, System.StringComparison.Ordinal)) return; _titleText = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(TitleText))); } }

        public PageSetCategory Category => _grouping.Category;
        public IReadOnlyList<PageSetInfo> PageSets => _grouping.PageSets;
        public bool IsSelected { get { return _isSelected; } set { if (_isSelected == value) return; _isSelected = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected))); } }
        public IMvxCommand SelectCommand { get; }
        public string DescriptionText { get { return _descriptionText; } private set { if (string.Equals(_descriptionText, value, System.StringComparison.Ordinal)) return; _descriptionText = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(DescriptionText))); } }
        public IBritezaImage PreviewImage { get { return _previewImage; } private set { if (Equals(_previewImage, value)) return; _previewImage = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviewImage))); } }
        public bool ShowShoppingCart { get { return _showShoppingCart; } set { if (_showShoppingCart == value) return; _showShoppingCart = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowShoppingCart))); } }
        public SnapProduct Product => _grouping.Product;

        public void Localize()
        {
            // Strings.Culture is read on every call, so rerunning Localize after a culture change
            // refreshes both texts.
            TitleText = (string)_titleValueConverter.Convert(Category, typeof(string), null, Strings.Culture);
            DescriptionText = (string)_titleValueConverter.Convert(Category, typeof(string), ValueConverterOption.Description, Strings.Culture);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
