/*
 * Backs the new-user wizard's purchase-options page, which shows three option cards, Activate,
 * Claim and Edit, each with a title, subtitle, description and button label. It also hides the
 * wizard's own Next and Back buttons. Each card's command first records its choice in
 * SelectedPurchaseOption and then runs the goToNextPage command supplied by the caller, so
 * anything triggered by that navigation can already read the choice. Localize fills all twelve
 * texts from Strings. It is called once at the end of the constructor and, being a public
 * override, can be run again to refresh them.
 */
using System;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    using Common;
    using Ioc;
    using Locale;
    using MvvmCross.Commands;
    using Services;
    using Snap.Core.Common;

    public class NewUserWizardPurchaseOptionsViewModel : NewUserWizardPageViewModelBase
    {
        public NewUserWizardPurchaseOptionsViewModel(NewUserWizardViewModel parentWizard, IMvxCommand goToNextPage)
                    : base(parentWizard)
        {
            // The icon is resolved once here, and SnapImage has no setter, so it stays the same
            // for the life of this page.
            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            SnapImage = resourceService.GetImage("TDSnapIconAndText.png");

            // Next and Back are hidden because the three option commands perform the navigation
            // themselves.
            ShowNextButton = ShowBackButton = false;
            NextEnabled = true;

            // The option is stored before Execute, so code run by the navigation sees the new
            // choice. If the same option is picked twice, the setter raises no change, but
            // navigation still runs.
            ActivateCommand = new MvxCommand(
                () =>
                {
                    SelectedPurchaseOption = NewUserWizardPurchaseOption.Activate;
                    goToNextPage.Execute();
                });

            ClaimCommand = new MvxCommand(
                () =>
                {
                    SelectedPurchaseOption = NewUserWizardPurchaseOption.Claim;
                    goToNextPage.Execute();
                });

            EditCommand = new MvxCommand(
                () =>
                {
                    SelectedPurchaseOption = NewUserWizardPurchaseOption.Edit;
                    goToNextPage.Execute();
                });

            this.Localize();
        }

        public IBritezaImage SnapImage { get; }

        /// <summary>
        /// Each text property below follows one pattern: a private setter used by Localize, an
        /// ordinal comparison that skips equal values, and RaisePropertyChanged only on a real
        /// change. Rerunning Localize with unchanged strings therefore notifies nothing.
        /// </summary>
        public string ActivateTitle
        {
            get => _activateTitle;
            private set
            {
                if (string.Equals(_activateTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activateTitle = value;
                RaisePropertyChanged(nameof(ActivateTitle));
            }
        }

        private string _activateTitle;

        public string ActivateSubTitle
        {
            get => _activateSubTitle;
            private set
            {
                if (string.Equals(_activateSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activateSubTitle = value;
                RaisePropertyChanged(nameof(ActivateSubTitle));
            }
        }

        private string _activateSubTitle;

        public string ActivateDescription
        {
            get => _activateDescription;
            private set
            {
                if (string.Equals(_activateDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activateDescription = value;
                RaisePropertyChanged(nameof(ActivateDescription));
            }
        }

        private string _activateDescription;

        public string ActivateButtonLabel
        {
            get => _activateButtonLabel;
            private set
            {
                if (string.Equals(_activateButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activateButtonLabel = value;
                RaisePropertyChanged(nameof(ActivateButtonLabel));
            }
        }

        private string _activateButtonLabel;

        /// <summary>
        /// Same change-checked pattern as the Activate texts, for the Claim card.
        /// </summary>
        public string ClaimTitle
        {
            get => _claimTitle;
            private set
            {
                if (string.Equals(_claimTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _claimTitle = value;
                RaisePropertyChanged(nameof(ClaimTitle));
            }
        }

        private string _claimTitle;

        public string ClaimSubTitle
        {
            get => _claimSubTitle;
            private set
            {
                if (string.Equals(_claimSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _claimSubTitle = value;
                RaisePropertyChanged(nameof(ClaimSubTitle));
            }
        }

        private string _claimSubTitle;

        public string ClaimDescription
        {
            get => _claimDescription;
            private set
            {
                if (string.Equals(_claimDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _claimDescription = value;
                RaisePropertyChanged(nameof(ClaimDescription));
            }
        }

        private string _claimDescription;

        public string ClaimButtonLabel
        {
            get => _claimButtonLabel;
            private set
            {
                if (string.Equals(_claimButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _claimButtonLabel = value;
                RaisePropertyChanged(nameof(ClaimButtonLabel));
            }
        }

        private string _claimButtonLabel;

        /// <summary>
        /// Same change-checked pattern again, for the Edit card.
        /// </summary>
        public string EditTitle
        {
            get => _editTitle;
            private set
            {
                if (string.Equals(_editTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editTitle = value;
                RaisePropertyChanged(nameof(EditTitle));
            }
        }

        private string _editTitle;

        public string EditSubTitle
        {
            get => _editSubTitle;
            private set
            {
                if (string.Equals(_editSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editSubTitle = value;
                RaisePropertyChanged(nameof(EditSubTitle));
            }
        }

        private string _editSubTitle;

        public string EditDescription
        {
            get => _editDescription;
            private set
            {
                if (string.Equals(_editDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editDescription = value;
                RaisePropertyChanged(nameof(EditDescription));
            }
        }

        private string _editDescription;

        public string EditButtonLabel
        {
            get => _editButtonLabel;
            private set
            {
                if (string.Equals(_editButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editButtonLabel = value;
                RaisePropertyChanged(nameof(EditButtonLabel));
            }
        }

        private string _editButtonLabel;

        /// <summary>
        /// Holds the enum's default value until one of the three commands runs; only those commands
        /// set it.
        /// </summary>
        public NewUserWizardPurchaseOption SelectedPurchaseOption
        {
            get => _selectedPurchaseOption;
            private set
            {
                if (_selectedPurchaseOption == value)
                {
                    return;
                }

                _selectedPurchaseOption = value;
                RaisePropertyChanged(nameof(SelectedPurchaseOption));
            }
        }

        private NewUserWizardPurchaseOption _selectedPurchaseOption;

        /// <summary>
        /// Each command is built once in the constructor and captures the goToNextPage command it
        /// was given.
        /// </summary>
        public IMvxCommand ActivateCommand { get; }

        public IMvxCommand ClaimCommand { get; }

        public IMvxCommand EditCommand { get; }

        /// <summary>
        /// Identifies this page to the wizard as the purchase-options step, and ShowPageProgress
        /// returns false for it.
        /// </summary>
        public override NewUserWizardPageType PageType => NewUserWizardPageType.PurchaseOptions;

        public override bool ShowPageProgress => false;

        /// <summary>
        /// Calls base.Localize first, then assigns every text through the change-checked setters,
        /// so only texts that differ from their current values raise PropertyChanged.
        /// </summary>
        public override void Localize()
        {
            base.Localize();

            ActivateTitle = Strings.ActivateTitle;
            ActivateSubTitle = Strings.ActivateOptionSubTitle;
            ActivateDescription = Strings.ActivateOptionDescription;
            // The Activate button label reuses the ActivateTitle string, and the Claim label
            // likewise reuses ClaimOption. Only Edit has a separate button string, EditOptionGo.
            ActivateButtonLabel = Strings.ActivateTitle;

            ClaimTitle = Strings.ClaimOption;
            ClaimSubTitle = Strings.ClaimOptionSubTitle;
            ClaimDescription = Strings.ClaimOptionDescription;
            ClaimButtonLabel = Strings.ClaimOption;

            EditTitle = Strings.EditOption;
            EditSubTitle = Strings.EditOptionSubTitle;
            EditDescription = Strings.EditOptionDescription;
            EditButtonLabel = Strings.EditOptionGo;
        }
    }
}
