/*
 * Runs the user-backup wizard, building each page lazily in FactoryNextPage from whichever page is
 * current. GetFirstPage picks a local export page, a login-conflict page when the user being
 * backed up has an email that differs from the current user's, or the name page. From the conflict
 * page, the current-account choice leads to the name page, and the other-account choice leads to a
 * login page. A successful login stores a token, and the login branch then builds an HTTP provider
 * and export service that authenticate with that token. The name and local pages lead to an
 * in-progress page that starts the export as soon as it is created.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Http;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    public class BackupUserWizardViewModel : WizardViewModelBase
    {
        public IUserDescriptor UserToBackup { get; }

        /// <summary>
        /// base.GoBack runs first, so CurrentPage below is the page just returned to, not the one
        /// left.
        /// </summary>
        protected override void GoBack()
        {
            base.GoBack();

            // if we made it to the login page but then went back, then forget we
            // logged in successfully to the other user
            if (_loginViewModel != null)
            {
                // True when stepping back from the name page onto the login page;
                // GetOtherUserToken then yields null until the user logs in again.
                if (CurrentPage.ViewModel == _loginViewModel)
                {
                    _otherUserLogin = null;
                }
            }
        }

        /// <summary>
        /// On the login page, Next triggers the login instead of navigating, and
        /// OnSuccessfulLoginToOtherUser moves forward only if the login succeeds.
        /// </summary>
        protected override void GoNext()
        {
            // if we're on the login page, give the page a chance to login before navigating to the next page.
            if (CurrentPage.ViewModel == _loginViewModel && _loginViewModel.ActionCommand.CanExecute())
            {
                _loginViewModel.ActionCommand.Execute();
            }
            else
            {
                base.GoNext();
            }
        }

        /// <summary>
        /// Decides whether FactoryNextPage must rebuild the next page instead of reusing the one on
        /// the navigation stack.
        /// </summary>
        protected override bool NewPageRequired()
        {
            if (base.NewPageRequired())
            {
                return true;
            }
            
            // if the next page is the "in progress" page, then we need to instantiate a new page
            if (_navigationStack.PeekNextPage() == _inProgressViewModel)
            {
                // The in-progress page starts its export when it is built, so going back and then
                // forward again builds a fresh page and starts a new export.
                return true;
            }

            // if we are on the login conflict page and have changed our selection, we must
            // create a new page.
            if (CurrentPage.ViewModel == _loginConflictViewModel
                && _backupAccountOption != _loginConflictViewModel.ChosenAccount)
            {
                // _backupAccountOption holds the choice used to build the following page, so a
                // different choice now needs a different page (name page versus login page).
                return true;
            }

            return false;
        }

        protected override WizardPageViewModelBase FactoryNextPage()
        {
            WizardPageViewModelBase page = null;
            if (CurrentPage.ViewModel == _nameViewModel)
            {
                // _importExportServiceOverride is null unless the login branch ran, so this export
                // uses the default service for the current account.
                page = _inProgressViewModel = new ExportPackageInProgressViewModel(UserToBackup, "BackingUpUserFormat", _nameViewModel.Name);
                _inProgressViewModel.BeginUserBackupQuadaDorExport(_importExportServiceOverride);
            }
            else if (CurrentPage.ViewModel == _localViewModel)
            {
                page = _inProgressViewModel = new ExportPackageInProgressViewModel(UserToBackup, "BackingUpUserFormat", UserToBackup.FriendlyName);
                _inProgressViewModel.BeginUserBackupLocal(_localViewModel.ExportFileHandler, _localViewModel.ExportPath);
            }
            else if (CurrentPage.ViewModel == _loginConflictViewModel)
            {
                // Recorded so NewPageRequired can detect a later change of choice.
                _backupAccountOption = _loginConflictViewModel.ChosenAccount;
                if (_loginConflictViewModel.ChosenAccount == BackupAccountOption.CurrentAccount)
                {
                    page = _nameViewModel = new BackupUserToQuadaDorNameViewModel(UserToBackup.FriendlyName, null);
                }
                else
                {
                    page = _loginViewModel = new UserLoginWizardPageViewModel(OnSuccessfulLoginToOtherUser, _loginConflictViewModel.OtherUserEmail, true);
                }
            }
            else if (CurrentPage.ViewModel == _loginViewModel)
            {
                // The provider fetches its token lazily through GetOtherUserToken, so every
                // request it makes uses the other account's login stored in _otherUserLogin.
                _httpClientProviderOverride = SnapModel.FactoryHttpClientProvider(GetOtherUserToken);
                _importExportServiceOverride = new PackageImportExportService(new QuadaDorApi(_httpClientProviderOverride));
                // Passing the same service lets the name page check for duplicates among the other
                // account's backups; the later export in the name-page branch uses it too.
                page = _nameViewModel = new BackupUserToQuadaDorNameViewModel(UserToBackup.FriendlyName, _importExportServiceOverride);
            }
            return page;
        }

        public BackupUserWizardViewModel(IPageSetEditor editor, IUserDescriptor user, ExportDestination destination, Action<ModalResult> resultAction)
            : base(editor, resultAction)
        {
            if (editor == null)
            {
                throw new ArgumentNullException(nameof(editor));
            }

            _destination = destination;
            // The editor check runs after the base constructor has already received the editor.
            UserToBackup = user ?? throw new ArgumentNullException(nameof(user));

            var firstPage = GetFirstPage(editor.PageSet.User, user, destination);
            // The first page must be chosen before Initialize, which receives it as the wizard's
            // starting page.
            Initialize(firstPage, null);

            Localize();
        }

        /// <summary>
        /// Only the login branch creates the provider, so the field is null when that path was
        /// never taken.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)_httpClientProviderOverride)?.Dispose();
                _httpClientProviderOverride = null;
            }

            base.Dispose(disposing);
        }

        private WizardPageViewModelBase GetFirstPage(IUser currentUser, IUserDescriptor userToBackup, ExportDestination destination)
        {
            if (destination == ExportDestination.Local)
            {
                return _localViewModel = new ExportPackageLocalViewModel(userToBackup.FriendlyName, ImportExportType.User);
            }

            // Backing up the current user itself never shows the conflict page.
            if (currentUser.Descriptor.UniqueId != userToBackup.UniqueId)
            {
                string currentEmail = currentUser.Settings.MyTbdEmailAddress;
                string descriptorEmail = userToBackup.TryGetQuadaDorEmailAddress();

                // if the MTD email address differ (and we both have one)
                if (!string.IsNullOrEmpty(descriptorEmail) && !string.Equals(currentEmail, descriptorEmail, StringComparison.OrdinalIgnoreCase))
                {
                    // then ask the user which email address to use
                    return _loginConflictViewModel = new BackupUserLoginConflictViewModel(currentEmail, descriptorEmail);
                }
            }

            // A null service override makes the name page resolve the default export service.
            return _nameViewModel = new BackupUserToQuadaDorNameViewModel(UserToBackup.FriendlyName, null);
        }

        /// <summary>
        /// The token is stored before advancing, and base.GoNext is called directly so this
        /// override's login interception in GoNext is not run again.
        /// </summary>
        private void OnSuccessfulLoginToOtherUser(QuadaDorLoginToken token)
        {
            _otherUserLogin = token;
            base.GoNext();
        }

        private Task<string> GetOtherUserToken(CancellationToken token)
        {
            // Yields null when no login succeeded or the token has no login info; the cancellation
            // token is ignored.
            return Task.FromResult(_otherUserLogin?.LatestLoginInfo?.AccessToken);
        }

        private readonly ExportDestination _destination;

        private BackupAccountOption _backupAccountOption;

        private IHttpClientProvider _httpClientProviderOverride;
        private IPackageImportExportService _importExportServiceOverride;
        private QuadaDorLoginToken _otherUserLogin;

        private ExportPackageInProgressViewModel _inProgressViewModel;
        private ExportPackageLocalViewModel _localViewModel;
        private BackupUserLoginConflictViewModel _loginConflictViewModel;
        private UserLoginWizardPageViewModel _loginViewModel;
        private BackupUserToQuadaDorNameViewModel _nameViewModel;
    }
}
