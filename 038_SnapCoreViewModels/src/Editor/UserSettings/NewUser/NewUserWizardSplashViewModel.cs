/*
 * Presents the first choice of the new-user wizard: start a new user or restore an existing one.
 * The page hides the shared Next button and advances through its own two commands. Each command
 * records the choice in RestorePackage and then runs the navigation command supplied by the
 * wizard. Texts are filled by Localize, which the constructor calls once and which can be called
 * again to refresh them.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Strings = Snap.Core.Locale.Strings;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class NewUserWizardSplashViewModel : NewUserWizardPageViewModelBase
    {
        /// <summary>
        /// isFirstPage is only stored; showBackButton goes to the base page property.
        /// </summary>
        public NewUserWizardSplashViewModel(NewUserWizardViewModel parentWizard, IMvxCommand goToNextPage, bool isFirstPage, bool showBackButton) : base(parentWizard)
        {
            IsFirstPage = isFirstPage;
            ShowBackButton = showBackButton;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            SnapImage = resourceService.GetImage("TDSnapIconAndText.png");

            // Navigation comes from NewUserCommand and RestorePackageCommand instead of the shared
            // Next button.
            ShowNextButton = false;

            // Next is enabled from the start because this page needs no input before leaving.
            NextEnabled = true;

            // The flag is set before navigating, so it already holds false when goToNextPage runs
            // and later pages read it.
            NewUserCommand = new MvxCommand(() =>
                                            {
                                                RestorePackage = false;
                                                goToNextPage.Execute();
                                            });
            // Same order as NewUserCommand, with the flag set to true for the restore path.
            RestorePackageCommand = new MvxCommand(() =>
                                                   {
                                                       RestorePackage = true;
                                                       goToNextPage.Execute();
                                                   });

            Localize();
        }

        public bool IsFirstPage { get; }

        public IBritezaImage SnapImage { get; }

        /// <summary>
        /// Each text property compares ordinally and raises PropertyChanged only when the value
        /// changes, so repeated Localize calls stay quiet when the language is unchanged.
        /// </summary>
        private string newUserText;
        public string NewUserText
        {
            get => this.newUserText;
            private set
            {
                if (string.Equals(this.newUserText, value, StringComparison.Ordinal))
                    return;

                this.newUserText = value;
                RaisePropertyChanged(nameof(NewUserText));
            }
        }

        private string newUserDescriptionText;
        public string NewUserDescriptionText
        {
            get => this.newUserDescriptionText;
            private set
            {
                if (string.Equals(this.newUserDescriptionText, value, StringComparison.Ordinal))
                    return;

                this.newUserDescriptionText = value;
                RaisePropertyChanged(nameof(NewUserDescriptionText));
            }
        }

        private string newUserButtonText;
        public string NewUserButtonText
        {
            get => this.newUserButtonText;
            private set
            {
                if (string.Equals(this.newUserButtonText, value, StringComparison.Ordinal))
                    return;

                this.newUserButtonText = value;
                RaisePropertyChanged(nameof(NewUserButtonText));
            }
        }

        public IMvxCommand NewUserCommand { get; }

        private string restorePackageText;
        public string RestorePackageText
        {
            get => this.restorePackageText;
            private set
            {
                if (string.Equals(this.restorePackageText, value, StringComparison.Ordinal))
                    return;

                this.restorePackageText = value;
                RaisePropertyChanged(nameof(RestorePackageText));
            }
        }

        private string restorePackageDescriptionText;
        public string RestorePackageDescriptionText
        {
            get => this.restorePackageDescriptionText;
            private set
            {
                if (string.Equals(this.restorePackageDescriptionText, value, StringComparison.Ordinal))
                    return;

                this.restorePackageDescriptionText = value;
                RaisePropertyChanged(nameof(RestorePackageDescriptionText));
            }
        }

        private string restoreButtonText;
        public string RestoreButtonText
        {
            get => this.restoreButtonText;
            private set
            {
                if (string.Equals(this.restoreButtonText, value, StringComparison.Ordinal))
                    return;

                this.restoreButtonText = value;
                RaisePropertyChanged(nameof(RestoreButtonText));
            }
        }

        public IMvxCommand RestorePackageCommand { get; }

        /// <summary>
        /// Starts false and changes only through the two commands; the private setter keeps code
        /// outside this class from altering the recorded choice.
        /// </summary>
        private bool restorePackage;
        public bool RestorePackage
        {
            get => this.restorePackage;
            private set
            {
                if (this.restorePackage == value)
                    return;

                this.restorePackage = value;
                RaisePropertyChanged(nameof(RestorePackage));
            }
        }

        /// <summary>
        /// Overwrites all six texts from the current culture after the base Localize has run.
        /// </summary>
        public override void Localize()
        {
            base.Localize();

            this.NewUserText = Locale.Strings.NewUser;
            this.NewUserDescriptionText = Locale.Strings.NewUserDescription;
            this.NewUserButtonText = Locale.Strings.NewUserWizardGetStartedLabel;
            this.RestorePackageText = Locale.Strings.ExistingUserTitle2;
            this.RestorePackageDescriptionText = Locale.Strings.RestorePackageDescription;
            this.RestoreButtonText = Locale.Strings.Restore;
        }

        public override NewUserWizardPageType PageType => NewUserWizardPageType.Splash;

        /// <summary>
        /// Hides the page progress indicator on this page.
        /// </summary>
        public override bool ShowPageProgress => false;
    }
}
