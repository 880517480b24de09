/*
 * Runs the last page of the new-user wizard: it either creates a user from the choices gathered
 * earlier or restores one from a restore stream, and reports the outcome through the finalize
 * callback. BeginProcessing must be called to start the work. It records the start time and stores
 * the running task in UserFinalizationTask. A restore first runs a precheck. The precheck's
 * completion handler either maps a validity problem to a FinalizeStatus or passes through
 * ResolveRestoreConflictsAndContinue, which waits on the copy, replace or rename commands while
 * conflicts remain and then installs. Each change to FinalizeState refreshes the back button, the
 * status text and the rename validation.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using Content;
    using EntityModel;
    using Ioc;
    using Locale;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using ProductManagement.Snap;
    using Services;
    using Services.Impl;
    using Briteza.Tts;
    using Tts;
    using Utilities;
    using Snap.Core.Common;
    using Snap.Core.Storage;
    using Snap.Core.Utilities;
    using Snap.Core.ViewModels.Content;

    /// <summary>
    /// This is the last part of the new user workflow, responsible for actually create a new user in a background task.
    /// </summary>
    public sealed class NewUserWizardFinalizeViewModel : NewUserWizardPageViewModelBase
    {
        /// <summary>
        /// States shown by the page: two in-progress states, two conflict states that wait for the
        /// user's choice, and failure states. Idle is the starting value; UpdateStatusText has no
        /// case for it, so no status text is set while idle.
        /// </summary>
        public enum FinalizeStatus
        {
            Idle,
            CreatingUser,
            RestoringUser,
            NotEnoughSpace,
            UserAlreadyExists,
            UserNameAlreadyExists,
            NewVersionRequired,
            CorruptFile,
            DeprecatedDevice,
            UnableToDisplayAppStore
        }

        #region Member

        /// <summary>
        /// Milliseconds the progress state stays on screen before success is reported; see
        /// EnsureMinimumTimeHasPassed.
        /// </summary>
        private const int MinimumVisibleTime = 2000;

        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardFinalizeViewModel>>();
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        /// <summary>
        /// Receives the result, the new user's descriptor (null on failure) and a flag that is true
        /// only when the user came from an install after a restore.
        /// </summary>
        private readonly Action<FinalizeResult, IUserDescriptor, bool> _finalizeFinished;
        private readonly QuadaDorLoginToken _loginToken;
        private readonly NewUserWizardInfo _newUserWizardInfo;

        /// <summary>
        /// Assigned only through the FinalizeState property, so its side effects always run.
        /// </summary>
        private FinalizeStatus _finalizeState;
        private DateTime _processingStartTime;
        /// <summary>
        /// Unvalidated text typed for a rename; _newUserName holds the trimmed value only once it
        /// has validated.
        /// </summary>
        private string _rawName;
        /// <summary>
        /// Created inside the precheck task; it is cancelled when the page is left or disposed, and
        /// cleared after an install.
        /// </summary>
        private CancellationTokenSource _restoreCts;
        /// <summary>
        /// Set by the precheck completion handler, even when cancelled or failed, and stays null
        /// for a plain new user. The conflict commands do nothing while it is null, and UpdateName
        /// uses it to pick which validator checks the name.
        /// </summary>
        private IUserRestoreState _restoreState;

        private string _statusText;
        private BritezaColor _statusTextColor;
        private string _okGoBackText;
        private string _copyUserText;
        private string _replaceUserText;
        private string _downloadSnapText;
        private bool _enableRestoreUserWithNewName;
        private string _pickANewNamePrompt;
        private string _newUserNameErrorText;
        private string _newUserName;
        private Task _userFinalizationTask;

        #endregion

        #region Constructor(s)

        public NewUserWizardFinalizeViewModel( NewUserWizardViewModel parentWizard, Action<FinalizeResult, IUserDescriptor, bool> finalizeFinished,
                                               NewUserWizardInfo info, QuadaDorLoginToken loginToken )
            : base( parentWizard )
        {
            _finalizeFinished = finalizeFinished;
            _newUserWizardInfo = info;
            _loginToken = loginToken;
            ShowNextButton = false;
            ShowBackButton = false;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // In a right-to-left layout the back arrow image is used, so the arrow points in the
            // reading direction.
            NextButtonImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
                ? resourceService.GetImage( "back_arrow_dark.emf" )
                : resourceService.GetImage( "next_arrow_dark.emf" );

            // Leaving from an error or conflict state is reported as a failure with no descriptor.
            GoBackCommand = new MvxCommand( () => _finalizeFinished.Invoke( FinalizeResult.Failed, null, false ) );
            CopyUserCommand = new MvxCommand( () =>
                {
                    if ( _restoreState != null )
                    {
                        // Copy passes false plus a name that no current user has, built by
                        // appending the copy title as many times as needed.
                        // ResolveRestoreConflictsAndContinue then either installs or shows the
                        // next conflict that is still open.
                        _restoreState.ResolveUserConflict( false, GetUniqueUserNameForCopy( _restoreState.UserFriendlyName ) );
                        ResolveRestoreConflictsAndContinue( _restoreState );
                    }
                } );
            ReplaceUserCommand = new MvxCommand( () =>
                {
                    if ( _restoreState != null )
                    {
                        // Replace passes true and no name, then re-enters the same conflict loop
                        // as copy.
                        _restoreState.ResolveUserConflict( true, null );
                        ResolveRestoreConflictsAndContinue( _restoreState );
                    }
                } );
            RestoreUserWithNewNameCommand = new MvxCommand( () =>
                {
                    if ( _restoreState != null )
                    {
                        // NewUserName is non-null only after UpdateName accepted it, and the
                        // command's can-execute check follows EnableRestoreUserWithNewName.
                        // Together these keep a rejected name from being passed here.
                        _restoreState.ResolveUserNameConflict( NewUserName );
                        ResolveRestoreConflictsAndContinue( _restoreState );
                    }
                }, () => EnableRestoreUserWithNewName );
            DownloadSnapCommand = new MvxAsyncCommand( () => CoreIoc.Provider.Resolve<SnapViewModel>().HandleAppUpdateRequestAsync() );
            // Runs last so that every text property has a value. UpdateStatusText sets nothing
            // while the state is Idle.
            Localize();
        }

        #endregion

        #region Properties

        public override NewUserWizardPageType PageType => NewUserWizardPageType.Finalize;

        public override bool ShowPageProgress => true;

        public IBritezaImage NextButtonImage { get; }

        public FinalizeStatus FinalizeState
        {
            get => _finalizeState;
            private set
            {
                // The equality guard stops the side effects below from running again when the same
                // state is assigned twice.
                if (_finalizeState == value)
                {
                    return;
                }

                _finalizeState = value;
                RaisePropertyChanged( nameof( FinalizeState ) );

                // The back button, status text and name validation all depend on the new state, so
                // each is refreshed on every real change.
                UpdateShowBackButton();
                UpdateStatusText();
                // Re-run validation on the name to update, as we now are showing a different message
                UpdateName( _rawName );
            }
        }

        public string StatusText
        {
            get => _statusText;
            private set
            {
                if (string.Equals( _statusText, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _statusText = value;
                RaisePropertyChanged( nameof( StatusText ) );
            }
        }

        public BritezaColor StatusTextColor
        {
            get => _statusTextColor;
            private set
            {
                if (Equals( _statusTextColor, value ))
                {
                    return;
                }

                _statusTextColor = value;
                RaisePropertyChanged( nameof( StatusTextColor ) );
            }
        }

        public string OKGoBackText
        {
            get => _okGoBackText;
            private set
            {
                if (string.Equals( _okGoBackText, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _okGoBackText = value;
                RaisePropertyChanged( nameof( OKGoBackText ) );
            }
        }

        public IMvxCommand GoBackCommand { get; }

        public string CopyUserText
        {
            get => _copyUserText;
            private set
            {
                if (string.Equals( _copyUserText, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _copyUserText = value;
                RaisePropertyChanged( nameof( CopyUserText ) );
            }
        }

        public IMvxCommand CopyUserCommand { get; }

        public string ReplaceUserText
        {
            get => _replaceUserText;
            private set
            {
                if (string.Equals( _replaceUserText, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _replaceUserText = value;
                RaisePropertyChanged( nameof( ReplaceUserText ) );
            }
        }

        public IMvxCommand ReplaceUserCommand { get; }

        public string DownloadSnapText
        {
            get => _downloadSnapText;
            private set
            {
                if (string.Equals( _downloadSnapText, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _downloadSnapText = value;
                RaisePropertyChanged( nameof( DownloadSnapText ) );
            }
        }

        public IMvxCommand DownloadSnapCommand { get; }

        public bool EnableRestoreUserWithNewName
        {
            get => _enableRestoreUserWithNewName;
            private set
            {
                if (_enableRestoreUserWithNewName == value)
                {
                    return;
                }

                _enableRestoreUserWithNewName = value;
                RaisePropertyChanged( nameof( EnableRestoreUserWithNewName ) );
            }
        }

        public IMvxCommand RestoreUserWithNewNameCommand { get; }
        public string PickANewNamePrompt
        {
            get => _pickANewNamePrompt;
            private set
            {
                if (string.Equals( _pickANewNamePrompt, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _pickANewNamePrompt = value;
                RaisePropertyChanged( nameof( PickANewNamePrompt ) );
            }
        }

        public string NewUserNameErrorText
        {
            get => _newUserNameErrorText;
            private set
            {
                if (string.Equals( _newUserNameErrorText, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _newUserNameErrorText = value;
                RaisePropertyChanged( nameof( NewUserNameErrorText ) );
            }
        }

        public string NewUserName
        {
            get => _newUserName;
            set
            {
                if (string.Equals( _newUserName, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _newUserName = value;
                RaisePropertyChanged( nameof( NewUserName ) );
            }
        }

        public Task UserFinalizationTask
        {
            get => _userFinalizationTask;
            private set
            {
                if (Equals( _userFinalizationTask, value ))
                {
                    return;
                }

                _userFinalizationTask = value;
                RaisePropertyChanged( nameof( UserFinalizationTask ) );
            }
        }

        public string RawName
        {
            get => _rawName;
            set
            {
                if (string.Equals( _rawName, value, StringComparison.Ordinal ))
                {
                    return;
                }

                _rawName = value;
                RaisePropertyChanged( nameof( RawName ) );
                // Every edit is revalidated at once, so the error text and the rename command's
                // enabled state follow the typing.
                UpdateName( _rawName );
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called from the constructor and whenever the language changes. It re-derives the status
        /// text from the current state, and it also revalidates the name so the error message
        /// appears in the new language.
        /// </summary>
        public override void Localize()
        {
            UpdateStatusText();
            OKGoBackText = Strings.OKGoBack;
            CopyUserText = Strings.CreateACopy;
            ReplaceUserText = Strings.ReplaceUser;
            DownloadSnapText = Strings.DownloadLatestSnap;
            PickANewNamePrompt = Strings.PickANewName;
            UpdateName( _rawName );
        }

        /// <summary>
        /// Start processing in the background and update our UI state.
        /// </summary>
        public void BeginProcessing()
        {
            // Must be set before either task starts, because EnsureMinimumTimeHasPassed measures
            // from it.
            _processingStartTime = DateTime.Now;
            if ( _newUserWizardInfo.IsUserRestore )
            {
                // The exit button is offered only for a restore. Leaving the page triggers
                // OnNavigatingFrom, which cancels an unfinished restore.
                ShowExitButton = true;
                UserFinalizationTask = RestoreUser();
            }
            else
            {
                ShowExitButton = false;
                UserFinalizationTask = CreateNewUser();
            }
        }

        protected override void UnconventionalDispose( bool disposing )
        {
            if ( disposing )
            {
                // Cancels any precheck or install still running before the token source is
                // disposed.
                _restoreCts?.Cancel();
                _restoreCts?.Dispose();
                _restoreCts = null;
            }
            base.UnconventionalDispose( disposing );
        }

        public override void OnNavigatingFrom()
        {
            base.OnNavigatingFrom();
            // If exiting the page before restore is complete, cancel the restore
            _restoreCts?.Cancel();
            _restoreCts = null;
        }

        #region New user

        /// <summary>
        /// Kick off a task to actually create our user, in the background.
        /// </summary>
        private Task CreateNewUser()
        {
            // Set on the caller's thread before the background work starts, so the status text
            // shows right away.
            FinalizeState = FinalizeStatus.CreatingUser;

            // Creation runs on a thread-pool thread, so the callback is also invoked there. An
            // exception from CreateUser skips the callback and is left in the returned task.
            return Task.Run( async () =>
                             {
                                 var newUserOptions = GetNewUserOptions( _newUserWizardInfo );
                                 var newUserDescriptor = _userService.CreateUser( newUserOptions );
                                 await EnsureMinimumTimeHasPassed();
                                 _finalizeFinished?.Invoke( FinalizeResult.Success, newUserDescriptor, false );
                             } );
        }

        #endregion

        #region User restore

        /// <summary>
        /// Kick off a task to restore the user from a restore file
        /// </summary>
        private Task RestoreUser()
        {
            FinalizeState = FinalizeStatus.RestoringUser;

            // ReSharper disable once AccessToModifiedClosure
            var progressCallback = new MainThreadOperationCallback<IUserRestoreState>( 1f, null,
                ( wasCancelled, error, restoreState ) =>
                {
                    // Stored before the checks below, so later commands and name validation see
                    // the latest state even after a cancel or an error.
                    _restoreState = restoreState;
                    if ( wasCancelled )
                    {
                        // Cancellation is initiated by user, so do not update UI with the results
                        return;
                    }

                    if ( error != null )
                    {
                        _logger.LogError( error, "Error occurred during user restore" );
                        FinalizeState = FinalizeStatus.CorruptFile;
                        return;
                    }

                    if ( restoreState.ValidityResult != UserRestoreValidity.OK )
                    {
                        // Mapping a validity problem may await an app-store version query, so it
                        // runs detached and its exceptions are logged.
                        HandleValidityError( restoreState.ValidityResult ).FireAndForget( _logger );
                        return;
                    }

                    ResolveRestoreConflictsAndContinue( restoreState );
                } );

            // The token source is created inside the task, so it does not exist until the task
            // runs. A cancel issued before then finds no token source.
            return Task.Run( () =>
                             {
                                 _restoreCts = new CancellationTokenSource();
                                 _userService.PrecheckUserRestore( _newUserWizardInfo.RestoreStreamProvider, _loginToken, progressCallback, _restoreCts.Token );
                             } );
        }

        /// <summary>
        /// Installs the restored user and reports the result.
        /// </summary>
        private async Task InstallUserAsync( IUserRestoreState restoreState )
        {
            // A null descriptor from the install is treated the same as a corrupt file.
            var newUserDescriptor = await _userService.InstallUserAsync( restoreState, _restoreCts.Token );
            if ( newUserDescriptor != null )
            {
                await EnsureMinimumTimeHasPassed();
                // True marks the user as restored, which the new-user path never reports.
                _finalizeFinished?.Invoke( FinalizeResult.Success, newUserDescriptor, true );
            }
            else
            {
                // Setting the state on the main thread keeps the property-change notifications off
                // the background thread.
                InvokeOnMainThread( () => FinalizeState = FinalizeStatus.CorruptFile, true );
            }

            _restoreCts = null;
        }

        /// <summary>
        /// Given an input user restore validity result, update the finalize state accordingly.
        /// </summary>
        private async Task HandleValidityError( UserRestoreValidity validity )
        {
            // Only NewVersionRequired and NotEnoughSpace have their own states. Every other value,
            // including any not listed, falls through to CorruptFile.
            switch ( validity )
            {
                case UserRestoreValidity.NewVersionRequired:
                {
                    Version appStoreVersion = null;
                    // If no update service is registered, the version stays null and the device
                    // check below is skipped, so the result depends only on whether the store can
                    // be shown.
                    if ( CoreIoc.Provider.TryResolve<IAppUpdateService>( out var appUpdateService ) )
                    {
                        appStoreVersion = await appUpdateService.GetLatestVersionAsync();
                    }
                    // Example: the store reports a version this device cannot install, which gives
                    // DeprecatedDevice. If the version is installable but the store cannot be
                    // opened, the result is UnableToDisplayAppStore. Otherwise the user is told a
                    // new version is needed.
                    if ( appStoreVersion != null && !BritezaDeviceHelper.CanUpdateDevice( appStoreVersion ) )
                    {
                        FinalizeState = FinalizeStatus.DeprecatedDevice;
                    }
                    else if ( !CoreIoc.Provider.Resolve<SnapAppStore>().CanShowStore )
                    {
                        FinalizeState = FinalizeStatus.UnableToDisplayAppStore;
                    }
                    else
                    {
                        FinalizeState = FinalizeStatus.NewVersionRequired;
                    }

                    break;
                }

                case UserRestoreValidity.NotEnoughSpace:
                {
                    FinalizeState = FinalizeStatus.NotEnoughSpace;
                    break;
                }

                case UserRestoreValidity.CorruptFile:
                case UserRestoreValidity.InvalidPageSet:
                case UserRestoreValidity.InvalidUserSettings:
                case UserRestoreValidity.OtherError:
                default:
                {
                    FinalizeState = FinalizeStatus.CorruptFile;
                    break;
                }
            }
        }

        /// <summary>
        /// Entered from the precheck and again after each conflict choice, so conflicts are handled
        /// one at a time until none remain. UserAlreadyExists is offered before
        /// UserNameAlreadyExists. If the remaining conflicts include neither kind, the state is
        /// left unchanged.
        /// </summary>
        private void ResolveRestoreConflictsAndContinue( IUserRestoreState restoreState )
        {
            if ( !restoreState.UnresolvedConflicts.Any() )
            {
                // Kick off restore itself
                FinalizeState = FinalizeStatus.RestoringUser;
                // The install runs detached, with its exceptions logged, while the state shows
                // that the restore is in progress.
                InstallUserAsync( restoreState ).FireAndForget( _logger );
            }
            else
            {
                // Update UI to get user feedback and to resolve the restore conflicts.
                if ( restoreState.UnresolvedConflicts.Contains( UserRestoreConflict.UserAlreadyExists ) )
                {
                    FinalizeState = FinalizeStatus.UserAlreadyExists;
                }
                else if ( restoreState.UnresolvedConflicts.Contains( UserRestoreConflict.UserNameAlreadyExists ) )
                {
                    FinalizeState = FinalizeStatus.UserNameAlreadyExists;
                    // Setting RawName runs UpdateName, so the suggested name is validated and the
                    // rename command is enabled at once if the name is accepted.
                    RawName = GetSuggestedUserNameForNameConflict( _restoreState.UserFriendlyName );
                }
            }
        }

        private string GetUniqueUserNameForCopy( string userName )
        {
            // Names are compared case-insensitively in the current culture. Example: with users
            // "Sam" and "Sam Copy", the loop yields "Sam Copy Copy" when the copy title is "Copy".
            while ( _userService.Users.Any( u => string.Equals( u.FriendlyName, userName, StringComparison.CurrentCultureIgnoreCase ) ) )
            {
                userName = $"{userName} {Strings.CopyTitle}";
            }
            return userName;
        }

        /// <summary>
        /// Suggests a free name by counting up a trailing number, for at most ten tries. Example:
        /// with "Ann" and "Ann1" taken, the first pass gives "Ann1" and the second gives "Ann2". If
        /// ten tries are used, the original name is returned unchanged.
        /// </summary>
        private string GetSuggestedUserNameForNameConflict( string userName )
        {
            var newUserName = userName;
            var count = 0;
            while ( _userService.Users.Any( u => string.Equals( u.FriendlyName, newUserName, StringComparison.CurrentCultureIgnoreCase ) ) && count < 10 )
            {
                count++;
                // Matches only digits at the end of the name, so "Room 7" becomes "Room 8" but "7
                // Room" gets a 1 appended.
                var match = Regex.Match( newUserName, @"(\d+)$" );
                if ( match.Success )
                {
                    var value = int.Parse( match.Value );
                    ++value;
                    newUserName = newUserName.Replace( match.Value, value.ToString() );
                }
                else
                {
                    newUserName += "1";
                }
            }
            if ( count == 10 )
            {
                newUserName = userName;
            }

            return newUserName;
        }

        #endregion

        #region UI

        private void UpdateName( string name )
        {
            name = name?.Trim();
            // During a restore the name is checked by the restore state, which can account for the
            // users in the restore. Otherwise the user service checks it.
            var validationResult = _restoreState != null ? _restoreState.ValidateNewUserName( name ) : _userService.ValidateNewUserName( name );
            // Only an accepted name reaches NewUserName. An empty name clears it without showing
            // an error, and the four rejection reasons show a localized message. Each branch
            // re-raises can-execute so the rename command follows EnableRestoreUserWithNewName.
            switch ( validationResult )
            {
                case NameValidationResult.Success:
                {
                    NewUserName = name;
                    EnableRestoreUserWithNewName = true;
                    NewUserNameErrorText = null;
                    RestoreUserWithNewNameCommand.RaiseCanExecuteChanged();
                    break;
                }

                case NameValidationResult.NullOrEmpty:
                {
                    NewUserName = null;
                    EnableRestoreUserWithNewName = false;
                    NewUserNameErrorText = null;
                    RestoreUserWithNewNameCommand.RaiseCanExecuteChanged();
                    break;
                }

                case NameValidationResult.AlreadyExists:
                case NameValidationResult.MaxLengthExceeded:
                case NameValidationResult.InvalidCharacters:
                case NameValidationResult.SystemReserved:
                {
                    NewUserName = null;
                    EnableRestoreUserWithNewName = false;
                    NewUserNameErrorText = NameValidator.ResultToString( validationResult, NameValidationType.User );
                    RestoreUserWithNewNameCommand.RaiseCanExecuteChanged();
                    break;
                }
            }
        }

        private void UpdateShowBackButton()
        {
            // The back button is shown for the conflict and update states. CorruptFile and
            // NotEnoughSpace leave it hidden.
            ShowBackButton = FinalizeState == FinalizeStatus.UserAlreadyExists || FinalizeState == FinalizeStatus.UserNameAlreadyExists ||
                             FinalizeState == FinalizeStatus.NewVersionRequired || FinalizeState == FinalizeStatus.DeprecatedDevice ||
                             FinalizeState == FinalizeStatus.UnableToDisplayAppStore;
        }

        private void UpdateStatusText()
        {
            switch ( FinalizeState )
            {
                case FinalizeStatus.CreatingUser:
                {
                    // The CreatingUser state is also used for a page set restore, which gets its
                    // own wording.
                    StatusText = _newUserWizardInfo.IsPageSetRestore ? Strings.RestoringPageSet : Strings.CreatingUser;
                    // Progress and conflict states use the neutral colour; errors and the
                    // update-related states use red.
                    StatusTextColor = BritezaColors.Space;
                    break;
                }

                case FinalizeStatus.RestoringUser:
                {
                    StatusText = Strings.RestoringUser;
                    StatusTextColor = BritezaColors.Space;
                    break;
                }

                case FinalizeStatus.NotEnoughSpace:
                {
                    StatusText = Strings.RestoreOutOfSpaceError;
                    StatusTextColor = BritezaColors.Red;
                    break;
                }

                case FinalizeStatus.UserAlreadyExists:
                {
                    StatusText = Strings.RestoreUserAlreadyExistsWarning;
                    StatusTextColor = BritezaColors.Space;
                    break;
                }

                case FinalizeStatus.UserNameAlreadyExists:
                {
                    StatusText = Strings.RestoreDuplicateUserNameError;
                    StatusTextColor = BritezaColors.Space;
                    break;
                }

                case FinalizeStatus.NewVersionRequired:
                {
                    StatusText = Strings.RestoreNewVersionRequiredError;
                    StatusTextColor = BritezaColors.Red;
                    break;
                }

                case FinalizeStatus.DeprecatedDevice:
                {
                    // Both update warnings take the user title as their single format argument.
                    StatusText = string.Format( Strings.DeprecatedDeviceWarning, Strings.UserTitle );
                    StatusTextColor = BritezaColors.Red;
                    break;
                }

                case FinalizeStatus.UnableToDisplayAppStore:
                {
                    StatusText = string.Format( Strings.UpdateWithoutAppStoreWarning, Strings.UserTitle );
                    StatusTextColor = BritezaColors.Red;
                    break;
                }

                case FinalizeStatus.CorruptFile:
                {
                    StatusText = Strings.RestoreCorruptFileError;
                    StatusTextColor = BritezaColors.Red;
                    break;
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Waits to ensure that the finalizing has been shown for at least a defined amount of time
        /// </summary>
        private async Task EnsureMinimumTimeHasPassed()
        {
            // Example: if 500 ms have passed since BeginProcessing, this waits 1500 ms more. At
            // 2000 ms or more it returns without delay.
            var timeSince = DateTime.Now - _processingStartTime;
            if ( timeSince.TotalMilliseconds < MinimumVisibleTime )
            {
                await Task.Delay( MinimumVisibleTime - (int)timeSince.TotalMilliseconds );
            }
        }

        /// <summary>
        /// Builds the base options first; language voices are added only when a voice was chosen.
        /// </summary>
        private NewUserOptions GetNewUserOptions( NewUserWizardInfo newUserInfo )
        {
            var newUserOptions = GetDefaultNewUserOptions( newUserInfo );

            return SetLanguageSpecificVoices( newUserInfo, newUserOptions );
        }

        private NewUserOptions GetDefaultNewUserOptions( NewUserWizardInfo newUserInfo )
        {
            // Starts from factory defaults. Navigation by button is turned on when the chosen
            // access method resolves to any navigation type other than None.
            var settings = UserSettings.Factory();
            settings.AccessMethodType = newUserInfo.AccessMethod;
            settings.UseButtonNavigation = AccessMethodHelper.GetActiveNavigationType( settings ) != NavigationType.None;

            // Account email and password come from the wizard's login token when one is present;
            // the password is stored only in scrambled form.
            settings.MyTbdEmailAddress = newUserInfo.QuadaDorLoginToken?.LatestLoginInfo?.Email;
            if ( !string.IsNullOrEmpty( newUserInfo.QuadaDorLoginToken?.Password ) )
            {
                settings.MyTbdPassword = Utils.Scramble( Encoding.UTF8.GetBytes( newUserInfo.QuadaDorLoginToken.Password ) );
            }

            settings.Name = newUserInfo.Name;
            TtsVoiceInfo ttsVoiceInfo = null;
            // With no voice chosen, Voice stays null, and SetLanguageSpecificVoices then adds
            // nothing.
            if ( newUserInfo.Voice != null )
            {
                if ( !newUserInfo.Voice.DownloadRequired )
                {
                    ttsVoiceInfo = newUserInfo.Voice.InstalledVoiceInfo;
                }
                else
                {
                    // A voice that still needs downloading is passed on through its downloadable
                    // description rather than as an installed voice.
                    ttsVoiceInfo = newUserInfo.Voice.DownloadableVoiceInfo.ToTtsVoiceInfo();
                }
            }

            var pageSetInfo = newUserInfo.PageSet;

            // Apply recommended settings, but only if we are creating a new page set user as well. Do not try to change user on restore.
            pageSetInfo.Metadata?.SetRecommendedSettings( settings, CoreIoc.Provider.Resolve<IGlobalSettings>() );

            var newUserOptions = new NewUserOptions
                                 {
                                     PageSet = pageSetInfo.Descriptor,
                                     IsSyncedPageSet = newUserInfo.IsSyncedPageSet,
                                     GridDimension = newUserInfo.GridDimension,
                                     Settings = settings,
                                     Voice = ttsVoiceInfo
                                 };
            return newUserOptions;
        }

        private static NewUserOptions SetLanguageSpecificVoices( NewUserWizardInfo newUserInfo, NewUserOptions options )
        {
            // Without a base voice there is nothing to pair with the extra languages, so the
            // options are returned as they are.
            if ( options.Voice == null )
            {
                return options;
            }

            // The first ordered language code is skipped. Example: with codes en, es and fr,
            // voices are looked up only for es and fr, based on the chosen voice and the cached
            // downloadable voices.
            var additionalLanguages = newUserInfo.PageSet.Metadata?.OrderedLanguageCodes?.Skip( 1 );
            if ( additionalLanguages != null && additionalLanguages.Any() )
            {
                var sas = CoreIoc.Provider.Resolve<ISnapSas>();
                options.LanguageSpecificVoices = sas.GetLanguageSpecificVoices( additionalLanguages, 
                    options.Voice, newUserInfo.CachedDownloadableVoices );
            }

            return options;
        }

        #endregion

        #endregion
    }
}
