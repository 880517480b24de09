using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;
using System;
using System.ComponentModel;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    ///     You might be wondering why this class doesn't inherit from SelectableItemViewModel.
    ///     The short answer is that this isn't a case where we need to use RadioButtons like
    ///     those that exist in the editor's Symbol dialog or PageSet dialog. Those use image buttons for
    ///     the selectable control IN ADDITION to a button to view more information in the form
    ///     of a dialog.
    ///     In this class, the select button (which could be labeled ADD instead) can do double
    ///     duty and has no need to have a selection indicator as single selection is its only purpose.
    /// </summary>
    public class NewUserWizardPageSetItem : ILocalizable, INotifyPropertyChanged
    {
        private readonly bool _showFullDisplayName;
        private bool _showBuy;
        private bool _isSelected;
        private string _displayText;

        /// <summary>
        /// showBuyButton sets the initial ShowBuy. The page later overwrites it whenever licenses
        /// change.
        /// </summary>
        public NewUserWizardPageSetItem(PageSetInfo pageSet,
                                        bool showBuyButton,
                                        bool showFullDisplayName,
                                        Action<NewUserWizardPageSetItem> onBuySelected,
                                        Action<NewUserWizardPageSetItem> onInfoSelected,
                                        Action<NewUserWizardPageSetItem> onSelected)
        {
            PageSet = pageSet;
            ShowBuy = showBuyButton;
            _showFullDisplayName = showFullDisplayName;

            BuyCommand = new MvxCommand(() => onBuySelected(this));
            ShowInfoCommand = new MvxCommand(() => onInfoSelected(this));
            // While the set is unlicensed, selecting it opens the buy flow instead, so an
            // unlicensed set can never become the selection through this command.
            SelectCommand = new MvxCommand(() =>
                                           {
                                               if (ShowBuy)
                                               {
                                                   onBuySelected(this);
                                               }
                                               else
                                               {
                                                   onSelected(this);
                                               }
                                           });

            // DisplayText is filled at construction so the item shows a name before any culture
            // change.
            Localize();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        public PageSetInfo PageSet { get; }

        public IMvxCommand BuyCommand { get; }

        public bool ShowBuy
        {
            get { return _showBuy; }
            set
            {
                if (_showBuy == value)
                {
                    return;
                }
                _showBuy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowBuy)));
            }
        }

        public IMvxCommand ShowInfoCommand { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public IMvxCommand SelectCommand { get; }

        public string DisplayText
        {
            get { return _displayText; }
            private set
            {
                if (string.Equals(_displayText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayText = value; 
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayText)));
            }
        }

        /// <summary>
        /// This reads straight through and never raises a change event.
        /// </summary>
        public string DescriptionText => PageSet.Descriptor.Description;      

        /// <summary>
        /// The full name is used only when it was requested and its key is non-empty; otherwise the
        /// short key is used. If both keys are empty, DisplayText keeps its previous value, which
        /// is null at first.
        /// </summary>
        public void Localize()
        {
            if (_showFullDisplayName)
            {
                if (!string.IsNullOrEmpty(PageSet.Metadata.FullDisplayNameKey))
                {
                    DisplayText = Locale.Localizer.Instance.Localize(PageSet.Metadata.FullDisplayNameKey, Locale.Strings.Culture);
                    return;
                }
            }

            if (!string.IsNullOrEmpty(PageSet.Metadata.DisplayNameKey))
            {
                DisplayText = Locale.Localizer.Instance.Localize(PageSet.Metadata.DisplayNameKey, Locale.Strings.Culture);
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
