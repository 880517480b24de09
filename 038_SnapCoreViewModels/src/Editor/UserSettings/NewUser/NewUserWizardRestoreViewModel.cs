/*
 * Drives the restore page of the new-user wizard, where the user picks what to restore, either
 * from packages listed for a logged-in account or from a local file. Login state lives in the
 * parent wizard's login helper. The page subscribes to that helper's token property and, on every
 * change, refreshes its texts and replaces the package picker, which exists only while logged in.
 * Both sources feed one selection rule, HasSelection, which sets NextEnabled and is reported to
 * the wizard through the selection callback. PackageType reports what the current selection
 * contains and prefers a local file over an online package.
 */
using System;
using System.IO;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Utilities;
using Strings = Snap.Core.Locale.Strings;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public class NewUserWizardRestoreViewModel : NewUserWizardPageViewModelBase
    {
        /// <summary>
        /// Run when a local file is chosen, so that choice advances the wizard at once.
        /// </summary>
        private readonly IMvxCommand _goToNextPage;
        /// <summary>
        /// Invoked after each recomputation of the selection so the wizard can react to it.
        /// </summary>
        private readonly Action _onSelectionChanged;
        private readonly NewUserWizardViewModel _parentWizard;

        private Func<Stream> _localRestoreStreamProvider;
        /// <summary>
        /// Weak subscription to the helper's token changes; it is disposed in UnconventionalDispose
        /// so later changes no longer reach this page.
        /// </summary>
        private IDisposable _loginTokenSubscription;

        public NewUserWizardRestoreViewModel(NewUserWizardViewModel parentWizard, Action onSelectionChanged, IMvxCommand goToNextPage, bool allowInAppRegistration) : base(parentWizard)
        {
            _parentWizard = parentWizard;
            _onSelectionChanged = onSelectionChanged;
            _goToNextPage = goToNextPage;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // Arrow image for the Next button; right-to-left layouts use the back arrow so the
            // image points the way forward in a mirrored layout.
            NextButtonImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.LeftToRight ? resourceService.GetImage("next_arrow_dark.emf") : resourceService.GetImage("back_arrow_dark.emf");

            // The sub view model starts from the helper's current token and reports login results
            // back through OnLoginViewModelStateChanged.
            LoginViewModel = new NewUserWizardLoginSubViewModel(_parentWizard.LoginHelper.QuadaDorLoginToken, OnLoginViewModelStateChanged, NextButtonImage, allowInAppRegistration);
            // Logs out of the sub view model first and then the helper; it can run only while
            // logged in, and its CanExecute is re-raised after every token change.
            LogoutCommand =
                new MvxCommand(() =>
                                {
                                    LoginViewModel.LogoutCommand.Execute();
                                    _parentWizard.LoginHelper.Logout();
                                },
                               () => IsLoggedIn);

            // Listens for changes to the helper's QuadaDorLoginToken property, matched by name.
            _loginTokenSubscription = _parentWizard.LoginHelper.SafeWeakSubscribe<QuadaDorLoginToken>(nameof(NewUserWizardQuadaDorLoginHelper.QuadaDorLoginToken), OnLoginHelperLoginTokenChanged);
            // Called once by hand so the page matches a login that already exists before any
            // change arrives; the handler ignores sender and arguments, so nulls are fine.
            OnLoginHelperLoginTokenChanged(null, null);

            Localize();
        }

        public override NewUserWizardPageType PageType => NewUserWizardPageType.Restore;

        public override bool ShowPageProgress => true;

        public IBritezaImage NextButtonImage { get; }

        private string prompt;
        public string PromptText
        {
            get => this.prompt;
            private set
            {
                if (string.Equals(this.prompt, value, StringComparison.Ordinal))
                    return;

                this.prompt = value;
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        /// <summary>
        /// False when the wizard has no login helper.
        /// </summary>
        public bool IsLoggedIn => _parentWizard.LoginHelper?.IsLoggedIn ?? false;

        private NewUserWizardLoginSubViewModel loginViewModel;
        public NewUserWizardLoginSubViewModel LoginViewModel
        {
            get => this.loginViewModel;
            private set
            {
                if (Equals(this.loginViewModel, value))
                    return;

                this.loginViewModel = value;
                RaisePropertyChanged(nameof(LoginViewModel));
            }
        }

        private string restoreFromLocalFileText;
        public string RestoreFromLocalFileText
        {
            get => this.restoreFromLocalFileText;
            private set
            {
                if (string.Equals(this.restoreFromLocalFileText, value, StringComparison.Ordinal))
                    return;

                this.restoreFromLocalFileText = value;
                RaisePropertyChanged(nameof(RestoreFromLocalFileText));
            }
        }

        private string loggedInAsText;
        public string LoggedInAsText
        {
            get => this.loggedInAsText;
            private set
            {
                if (string.Equals(this.loggedInAsText, value, StringComparison.Ordinal))
                    return;

                this.loggedInAsText = value;
                RaisePropertyChanged(nameof(LoggedInAsText));
            }
        }

        public MvxCommand LogoutCommand { get; }

        private string logoutText;
        public string LogoutText
        {
            get => this.logoutText;
            private set
            {
                if (string.Equals(this.logoutText, value, StringComparison.Ordinal))
                    return;

                this.logoutText = value;
                RaisePropertyChanged(nameof(LogoutText));
            }
        }

        /// <summary>
        /// Picking a local file moves straight to the next page. Next is recomputed afterwards,
        /// so the button stays enabled while either source has a selection.
        /// </summary>
        public Func<Stream> LocalRestoreStreamProvider
        {
            get => _localRestoreStreamProvider;
            set
            {
                if (Equals(_localRestoreStreamProvider, value))
                    return;

                _localRestoreStreamProvider = value;
                // PackageType is derived from this provider, so its change is announced too.
                RaisePropertyChanged(nameof(PackageType));
                RaisePropertyChanged(nameof(LocalRestoreStreamProvider));

                // NextEnabled is used here as a flag: a non-null file clears any online package so
                // only one source is selected, then moves on to the next page.
                NextEnabled = _localRestoreStreamProvider != null;
                if (NextEnabled)
                {
                    if (PackagePickerViewModel != null)
                        PackagePickerViewModel.SelectedPackage = null;
                    _goToNextPage?.Execute();
                }

                // The final value comes from HasSelection; for example, setting the provider back
                // to null first gives false, then true again if an online package is still
                // selected.
                NextEnabled = HasSelection;
            }
        }

        private string localRestoreFileExtension;
        public string LocalRestoreFileExtension
        {
            get => this.localRestoreFileExtension;
            set
            {
                if (string.Equals(this.localRestoreFileExtension, value, StringComparison.Ordinal))
                    return;

                this.localRestoreFileExtension = value;
                RaisePropertyChanged(nameof(PackageType));
                RaisePropertyChanged(nameof(LocalRestoreFileExtension));
            }
        }

        /// <summary>
        /// A local file wins over an online package. Example: a file whose extension equals
        /// UserBackupExtension gives User, while a file with any other unknown extension gives None
        /// without looking at the picker, because the picker branch is taken only when no file is
        /// set.
        /// </summary>
        public ImportExportType PackageType
        {
            get
            {
                if (LocalRestoreStreamProvider != null)
                {
                    if (string.Equals(LocalRestoreFileExtension, LocalUserService.UserBackupExtension))
                        return ImportExportType.User;
                    if (string.Equals(LocalRestoreFileExtension, LocalUserService.PageSetFileExtension))
                        return ImportExportType.PageSet;
                }
                else if (PackagePickerViewModel?.SelectedPackage != null)
                {
                    return PackagePickerViewModel.SelectedPackage.PackageType;
                }
                return ImportExportType.None;
            }
        }

        private NewUserWizardRestorePackagePickerViewModel packagePickerViewModel;
        public NewUserWizardRestorePackagePickerViewModel PackagePickerViewModel
        {
            get => this.packagePickerViewModel;
            private set
            {
                if (Equals(this.packagePickerViewModel, value))
                    return;

                this.packagePickerViewModel = value;
                // Raised because PackageType reads the picker's selection.
                RaisePropertyChanged(nameof(PackageType));
                RaisePropertyChanged(nameof(PackagePickerViewModel));
            }
        }

        public override void Localize()
        {
            base.Localize();

            UpdatePromptText();
            UpdateLoggedInText();
            this.LogoutText = Locale.Strings.LoginAsSomeoneElse2;
            this.RestoreFromLocalFileText = Locale.Strings.RestoreFromLocalFile;

            LoginViewModel?.Localize();
            PackagePickerViewModel?.Localize();
        }

        public override void OnNavigatingFrom()
        {
            base.OnNavigatingFrom();

            // When logged out, a pending login attempt is cancelled and its message cleared; when
            // logged in, only the package fetch is cancelled.
            if (!IsLoggedIn)
            {
                LoginViewModel.CancelLogin();
                LoginViewModel.InformationText = null;
            }
            else
            {
                PackagePickerViewModel?.CancelFetch();
            }
        }

        public override void OnNavigatingTo()
        {
            base.OnNavigatingTo();

            // A fetch that OnNavigatingFrom cancelled starts again when the page is shown.
            PackagePickerViewModel?.ResumeFetch();
        }

        /// <summary>
        /// The subscription is disposed first so a late token change cannot rebuild a picker during
        /// teardown; assigning null through the setters raises property changes for both children.
        /// </summary>
        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                _loginTokenSubscription?.Dispose();
                _loginTokenSubscription = null;

                LoginViewModel?.Dispose();
                LoginViewModel = null;

                PackagePickerViewModel?.Dispose();
                PackagePickerViewModel = null;
            }

            base.UnconventionalDispose(disposing);
        }

        private void UpdatePromptText()
        {
            PromptText = IsLoggedIn ? Strings.RestorePackagePrompt : Strings.LogInToViewRestorePackages;
        }

        private void UpdateLoggedInText()
        {
            // Null when logged out; when logged in, the localized prefix followed by the email of
            // the token's latest login.
            LoggedInAsText = IsLoggedIn ? Strings.MyTobiiPeltemexLoggedInAs + _parentWizard.LoginHelper.QuadaDorLoginToken.LatestLoginInfo.Email : null;
        }

        /// <summary>
        /// Passes any token from the login sub view model to the helper, marked as not coming from
        /// the login page.
        /// </summary>
        private void OnLoginViewModelStateChanged(QuadaDorLoginToken loginToken)
        {
            // We shouldn't try to restore the login state before we've made any attempt at restoring one.
            _parentWizard.LoginHelper.SetLoginToken(loginToken, isFromLoginPage: false);
        }

        /// <summary>
        /// Runs on every token change, whether login or logout, and once from the constructor.
        /// </summary>
        private void OnLoginHelperLoginTokenChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsLoggedIn));

            UpdatePromptText();
            UpdateLoggedInText();

            // The old picker is disposed before it is replaced so a previous account's package
            // list and fetch do not outlive the token change; a new picker is created only when
            // logged in.
            PackagePickerViewModel?.Dispose();
            PackagePickerViewModel = IsLoggedIn ?
                new NewUserWizardRestorePackagePickerViewModel(_parentWizard.LoginHelper.PackageImportService, _parentWizard.LoginHelper.QuadaDorApi, OnSelectedPackageChanged) :
                null;

            // Recomputes Next from the new picker and any local file, since the old picker's
            // selection is gone.
            OnSelectedPackageChanged();
            LogoutCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// True while an online package or a local file is selected.
        /// </summary>
        private bool HasSelection => PackagePickerViewModel?.SelectedPackage != null || _localRestoreStreamProvider != null;

        /// <summary>
        /// Given to each picker as its selection callback and also called directly after a picker
        /// swap.
        /// </summary>
        private void OnSelectedPackageChanged()
        {
            NextEnabled = HasSelection;
            _onSelectionChanged?.Invoke();
        }
    }
}
