/*
 * Manages a local user's input access method, language models, page set descriptors, stored
 * credentials and login session with the QuadaDor service. Assigning AccessMethodType tears down
 * the running access method and its settings binding, then builds and starts the new one, or falls
 * back to Touch and remembers the requested type when that type is unavailable.
 * OnAvailableAccessMethodsChanged later moves the user between the fallback and the remembered
 * type. Login requests go through GetLoginToken. The user keeps one token for the production login
 * server and one for the test server, and LoginToQuadaDorAsync and EnsureUserLoggedIn persist
 * credentials in Settings and raise LoginStateChanged. Sync permission updates share one
 * cancellation source that Dispose cancels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.PronunciationExceptions;
using Snap.Core.EventTracking.UserEvents;
using Snap.Core.GoogleAuthorization;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using SQLite.Net;
using SQLite.Net.Interop;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.LanguageModel.Core;
using Snap.Services.TobiiCloud;
using Utils = Snap.Core.Utilities.Utils;

namespace Snap.Core.Services.Impl
{
    public partial class LocalUserService : IUserService, INotifyPropertyChanged
    {
        #region LocalUser class
        private partial class LocalUser : ConnectionOwner<SQLiteConnection>, IUser, IPageSetManagement, ICredentialsStore,
            ILanguageModelProvider, IPronunciationExceptionCollectionProvider, INotifyPropertyChanged
        {
            /// <summary>
            /// Reports the type in use, which is Touch while a requested type is unavailable; the
            /// requested type is then held in _fellBackFromAccessMethodType. Example: with Scanning
            /// running, setting GazeSelection while it is unavailable stops Scanning, records
            /// GazeSelection and leaves the type at Touch with no access method object.
            /// </summary>
            public AccessMethodType AccessMethodType
            {
                get => _localUserAccessMethodType;
                set
                {
                    // Setting the current value again restarts nothing; it only drops a remembered
                    // fallback, so a user who picks Touch while fallen back stays on Touch when
                    // the requested type returns.
                    if (_localUserAccessMethodType == value)
                    {
                        // If the user set the access method to the fallback access method
                        // it's also (implicitly) requesting the fallback method to be reset
                        ClearAccessMethodFallbackState();
                        return;
                    }

                    _logger.LogTrace($"AccessMethodType={value}");

                    // Teardown order matters: the settings binding is disposed while AccessMethod
                    // still identifies its type, because CleanupAccessSettingsBindings switches on
                    // it, and only then is the method stopped and unhooked. AccessMethodState is
                    // forced to Stopped because the detached handler can no longer report it.
                    if (AccessMethod != null)
                    {
                        _logger.LogTrace("Cleaning up previous access method");

                        CleanupAccessSettingsBindings();
                        AccessMethod.Stop();
                        AccessMethod.StateChanged -= OnAccessMethodStateChanged;
                        AccessMethod = null;
                        AccessMethodState = AccessMethodState.Stopped;
                    }

                    // If the access method isn't available, don't create it
                    if (!_accessMethodTypeService.IsAccessMethodAvailable(value))
                    {
                        _logger.LogTrace("Requested access method is not available. Falling back to Touch");
                        // The requested type is remembered so OnAvailableAccessMethodsChanged can
                        // switch to it once it is available. The field is written directly instead
                        // of recursing through this setter, and PropertyChanged then reports
                        // Touch.
                        SetAccessMethodFallbackState(value);
                        _localUserAccessMethodType = AccessMethodType.Touch;
                        OnPropertyChanged(nameof(AccessMethodType));
                        return;
                    }

                    // The user is setting a method that isn't the fallback method,
                    // so we clear the access method fallback state
                    ClearAccessMethodFallbackState();

                    // Each case resolves a new instance from CoreIoc and ties it to Settings with
                    // that type's binding description, stored in the field
                    // CleanupAccessSettingsBindings disposes for that type. Touch, and any value
                    // without a case, leaves AccessMethod null, so nothing is started and switch
                    // events are dropped.
                    switch (value)
                    {
                        case AccessMethodType.Scanning:
                            AccessMethod = CoreIoc.Provider.Resolve<ScanningAccessMethod>();
                            _scanSettingsBindingContext = new SimpleOneWayBindingContext<ScanningAccessMethod, UserSettings>(AccessMethod as ScanningAccessMethod,
                                Settings, ScanSettingsBindingDescription);
                            break;
                        case AccessMethodType.GazeSelection:
                            AccessMethod = CoreIoc.Provider.Resolve<GazeSelectionAccessMethod>();
                            _gazeSelectionSettingsBindingContext =
                                new SimpleOneWayBindingContext<GazeSelectionAccessMethod, UserSettings>(AccessMethod as GazeSelectionAccessMethod, Settings,
                                    GazeSelectionSettingsBindingDescription);
                            break;
                        case AccessMethodType.TouchEnter:
                            AccessMethod = CoreIoc.Provider.Resolve<TouchEnterAccessMethod>();
                            _touchEnterSettingsBindingContext =
                                new SimpleOneWayBindingContext<TouchEnterAccessMethod, UserSettings>(AccessMethod as TouchEnterAccessMethod, Settings, TouchEnterSettingsBindingDescription);
                            break;
                        case AccessMethodType.TouchExit:
                            AccessMethod = CoreIoc.Provider.Resolve<TouchExitAccessMethod>();
                            _touchExitSettingsBindingContext =
                                new SimpleOneWayBindingContext<TouchExitAccessMethod, UserSettings>(AccessMethod as TouchExitAccessMethod, Settings, TouchExitSettingsBindingDescription);
                            break;
                        case AccessMethodType.AuditoryTouch:
                            AccessMethod = CoreIoc.Provider.Resolve<AuditoryTouchAccessMethod>();
                            _auditoryTouchSettingsBindingContext =
                                new SimpleOneWayBindingContext<AuditoryTouchAccessMethod,
                                    UserSettings>(AccessMethod as AuditoryTouchAccessMethod, Settings, AuditoryTouchSettingsBindingDescription);
                            break;
                        case AccessMethodType.MouseDwell:
                            AccessMethod = CoreIoc.Provider.Resolve<MouseDwellAccessMethod>();
                            _mouseDwellSettingsBindingContext =
                                new SimpleOneWayBindingContext<MouseDwellAccessMethod, UserSettings>(AccessMethod as MouseDwellAccessMethod, Settings, MouseDwellSettingsBindingDescription);
                            break;
                    }
                    
                    // The type is committed after AccessMethod already holds the new object, so
                    // PropertyChanged listeners that read AccessMethod see the new method.
                    _localUserAccessMethodType = value;
                    OnPropertyChanged(nameof(AccessMethodType));

                    if (AccessMethod != null)
                    {
                        _logger.LogTrace($"About to start {AccessMethod.Type} access method");

                        // Subscribing before TryStart lets state changes raised during start-up
                        // reach AccessMethodState.
                        AccessMethod.StateChanged += OnAccessMethodStateChanged;
                        AccessMethod.TryStart();
                    }
                }
            }

            /// <summary>
            /// The setter is guarded by equality. It calls OnAccessMethodStateChanged, which
            /// assigns the same value back and therefore returns at the guard instead of looping.
            /// </summary>
            public AccessMethodState AccessMethodState  {
                get => _accessMethodState;
                private set
                {
                    if (_accessMethodState == value)
                        return;
                    var prev = AccessMethodState;
                    _accessMethodState = value;
                    OnAccessMethodStateChanged(prev, AccessMethodState);
                    OnPropertyChanged(nameof(AccessMethodState));
                }
            }
            /// <summary>
            /// Replacing the access method object also raises a change for AudioFeedbackVoices, so
            /// listeners re-read that list along with AccessMethod.
            /// </summary>
            public IAccessMethod AccessMethod
            {
                get => _accessMethod;
                private set
                {
                    if (Equals(_accessMethod, value))
                        return;
                    _accessMethod = value;
                    OnPropertyChanged(nameof(AudioFeedbackVoices));
                    OnPropertyChanged(nameof(AccessMethod));
                }
            }

            #region ILanguageModelProvider

            /// <summary>
            /// Returns all the voices available for the user. This includes the
            /// voice that reads the whole app interface for a user.
            /// </summary>
            public IReadOnlyList<Voice> GetAllVoices()
            {
                // Speech voices come first, then audio feedback voices; duplicates are kept and a
                // new list is built on each call.
                return SpeechVoices.Concat(AudioFeedbackVoices).ToList();
            }

            public ILanguageModel GetLanguageModel(string requestedLocale)
            {
                // A null locale is treated as en. Models are cached per locale string: the first
                // request for a locale builds it through ILanguageService and later requests get
                // the same instance.
                string locale = requestedLocale ?? "en";
                if (!_languageModels.TryGetValue(locale, out var result))
                {
                    // Static models come from the users directory path, while learned (dynamic)
                    // models live under this user's root path, the folder ResetLearnedPredictions
                    // deletes.
                    var staticModelsDir = Path.Combine(_usersDirectoryPath, "SwiftKeyStaticModels");
                    var dynamicModelsDir = Path.Combine(_rootPath, "SwiftKeyDynamicModels");
                    result = _languageModels[locale] = CoreIoc.Provider
                        .Resolve<ILanguageService>()
                        .FactoryLanguageModel(locale, staticModelsDir, dynamicModelsDir);
                }
                return result;
            }

            public void ResetLearnedPredictions()
            {
                // only good way to do this at this time, is to remove the learning folder and rebuild all the language models
                var dynamicModelsDir = Path.Combine(_rootPath, "SwiftKeyDynamicModels");
                // Deleting recursively removes all learned data on disk; each model already cached
                // then resets its dynamic model. Locales not yet cached are built later, once the
                // folder is gone.
                if (Directory.Exists(dynamicModelsDir))
                {
                    Directory.Delete(dynamicModelsDir, true);
                }

                foreach (var languageModel in _languageModels.Values)
                {
                    languageModel.WordPredictor.ResetDynamicModel();
                }
            }

            #endregion ILanguageModelProvider

            #region IPageSetManagement

            public IPageSetDescriptor UpdatePageSetFriendlyNameAndDescription(IPageSetDescriptor pageSetDescriptor, string friendlyName, string description)
            {
                // IndexOf relies on the descriptor's equality, so a descriptor not in this user's
                // list throws before anything is written.
                int index = _pageSets.IndexOf(pageSetDescriptor);
                if (index < 0)
                {
                    throw new InvalidOperationException("Cannot modify a page set not owned by this user");
                }

                PageSet pageSet;
                // When the page set being edited is the one currently open, it is changed in place
                // and stays open; otherwise a temporary PageSet is opened from the descriptor's
                // file and disposed after the two properties are set.
                if (_pageSet != null && _pageSet.UniqueId == pageSetDescriptor.UniqueId)
                {
                    pageSet = _pageSet;
                }
                else
                {
                    pageSet = new PageSet(pageSetDescriptor.FilePath, null);
                }

                pageSet.FriendlyName = friendlyName;
                pageSet.Description = description;
                if (!ReferenceEquals(pageSet, _pageSet))
                {
                    pageSet.Dispose();
                }

                // A new descriptor built from the same file path replaces the old entry at the
                // same index and is returned. Example: with list [A, B], updating B writes the new
                // descriptor to index 1.
                var descriptor = new LocalPageSetDescriptor(pageSetDescriptor.FilePath);
                _pageSets[index] = descriptor;

                return descriptor;
            }

            public IPageSetDescriptor GetPageSetDescriptor(Guid uniqueId)
            {
                // Returns null when no descriptor has the id.
                return _pageSets.FirstOrDefault(pageSet => pageSet.UniqueId == uniqueId);
            }

            /// <summary>
            /// True only when a page set is open, it records a navigation preference, it supports
            /// swipe navigation, and that preference differs from Settings.UseButtonNavigation.
            /// Example: PreferNavigationButtons true with UseButtonNavigation false gives true.
            /// </summary>
            public bool NavigationTypeInConflict { 
                get
                {
                    // Comparing with true also covers _pageSet being null, since the left side is
                    // then null.
                    if (_pageSet?.PreferNavigationButtons.HasValue != true)
                    {
                        // No conflict for page sets that aren't yet migrated
                        return false;
                    }

                    if (!_pageSet.HasSwipeNavigationCapability)
                    {
                        // No conflict,  this page set can't do swipe navigation anyway, so navigation buttons should always be enabled
                        return false;
                    }

                    return _pageSet.PreferNavigationButtons.Value != Settings.UseButtonNavigation;
                }
            }

            #endregion IPageSetManagement

            #region ICredentialsStore

            /// <summary>
            /// A missing key yields false with credentials set to null. Both stored parts are
            /// passed back through Utils.UnScramble and decoded as UTF-8, mirroring
            /// TryWriteCredentials.
            /// </summary>
            bool ICredentialsStore.TryReadCredentials(string key, out Credentials credentials)
            {
                if (Settings.SecuredCredentials.TryGetValue(key, out var secureCredentials))
                {
                    var part1Array = Utils.UnScramble(secureCredentials.Part1);
                    var part2Array = Utils.UnScramble(secureCredentials.Part2);
                    credentials = new Credentials
                    {
                        Username = Encoding.UTF8.GetString(part1Array, 0, part1Array.Length),
                        Password = Encoding.UTF8.GetString(part2Array, 0, part2Array.Length)
                    };
                }
                else
                {
                    credentials = null;
                }

                return credentials != null;
            }

            bool ICredentialsStore.TryWriteCredentials(string key, Credentials credentials)
            {
                // A null credentials object is rejected without touching Settings. An existing
                // entry under the same key is overwritten, and the result is whatever
                // Settings.Save returns.
                if (credentials == null)
                    return false;
                
                var secureCredentials = new SecureCredentials
                {
                    Part1 = Utils.Scramble(Encoding.UTF8.GetBytes(credentials.Username)),
                    Part2 = Utils.Scramble(Encoding.UTF8.GetBytes(credentials.Password))
                };
                Settings.SecuredCredentials[key] = secureCredentials;
                return Settings.Save();
            }

            bool ICredentialsStore.TryRemoveCredentials(string key)
            {
                // We don't worry about the return value of TryRemove because we don't care whether
                // or not the value was even there to remove.
                if (Settings.SecuredCredentials.ContainsKey(key))
                {
                    Settings.SecuredCredentials.Remove(key);
                    return Settings.Save();
                }
                // A missing key counts as success without saving; when a key was removed, the
                // result comes from Settings.Save.
                return true;
            }

            #endregion ICredentialsStore

            protected override SQLiteConnection OpenConnection()
            {
                return new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), _settingsFilePath, true);
            }

            protected override void Dispose(bool disposing)
            {
                // Switch events are unhooked first so no input reaches the access method while it
                // is being torn down.
                if (disposing)
                {
                    _switchService.SwitchEvent -= OnSwitchEvent;
                    _snapProductTokenSource?.Dispose();
                    ExternalQuadaDorLogin = null;

                    _pageSet?.Dispose();
                    _pageSet = null;

                    // The shared sync-permissions source is cancelled before the cache is
                    // disposed, which also cancels running updates whose linked tokens include it.
                    _syncPermissionsCancellationTokenSource?.Cancel();
                    _syncPermissionsCancellationTokenSource?.Dispose();
                    _syncPermissionsCancellationTokenSource = null;
                    _syncPermissionsCache?.Dispose();
                    _syncPermissionsCache = null;

                    EventTracker?.DisposeIfDisposable();
                    EventTracker = null;

                    GoogleAuthorizer?.Dispose();
                    GoogleAuthorizer = null;

                    _atlasRemoteLibraryService?.Dispose();
                    _atlasRemoteLibraryService = null;

                    _atlasLocalLibraryService?.Dispose();
                    _atlasLocalLibraryService = null;
                    AtlasLibraryService?.DisposeIfDisposable();
                    AtlasLibraryService = null;

                    VisualTimer?.Dispose();
                    VisualTimer = null;

                    _userSettingsBindingContext?.Dispose();
                    _userSettingsBindingContext = null;

                    // The availability handler is detached before the type is reset, so it cannot
                    // move the user back to a remembered type during disposal. Setting Touch
                    // through the setter stops and unhooks the running method and disposes its
                    // settings binding; no object is created for Touch.
                    _accessMethodTypeService.OnAvailableAccessMethodsChanged -=
                        OnAvailableAccessMethodsChanged;
                    
                    ClearAccessMethodFallbackState();
                    AccessMethodType = AccessMethodType.Touch;
                }

                base.Dispose(disposing);
            }

            #region Code to support __InternalSetName and __InternalSetDescriptor

            /// <summary>
            /// Replaces the first entry with the same UniqueId when it is a different object; an
            /// identical or unmatched descriptor leaves the list unchanged.
            /// </summary>
            private void RefreshPageSetDescriptorIfNecessary(IPageSetDescriptor newDescriptor)
            {
                for (var i = 0; i < _pageSets.Count; i++)
                {
                    var descriptor = _pageSets[i];
                    if (descriptor.UniqueId == newDescriptor.UniqueId && !ReferenceEquals(newDescriptor, descriptor))
                    {
                        _pageSets[i] = newDescriptor;
                        break;
                    }
                }
            }

            public void __InternalSetName(string newName)
            {
                // The comparison is ordinal, so a change only in letter case still counts as a new
                // name. On a change the name is saved and Descriptor is rebuilt with the same
                // UniqueId.
                if (string.Equals(Settings.Name, newName, StringComparison.Ordinal))
                    return;
                Settings.Name = newName;
                Settings.Save();
                Descriptor = new LocalUserDescriptor(_rootPath, Descriptor.UniqueId, newName);
            }

            #endregion

            public IDisposable TemporarilyCloseConnections()
            {
                return new ConnectionLock(this);
            }

            /// <summary>
            /// Stores the email as given and the password as UTF-8 bytes passed through
            /// Utils.Scramble, then saves; GetQuadaDorTokenAsync reverses this to log in again when
            /// no token is held.
            /// </summary>
            private void PersistUserCredentials(string emailAddress, string password)
            {
                // update QuadaDor email and password in user settings
                Settings.MyTbdEmailAddress = emailAddress;
                var myTbdPassword = Utils.Scramble(Encoding.UTF8.GetBytes(password));
                Settings.MyTbdPassword = myTbdPassword;
                Settings.Save();
            }

            private async Task<QuadaDorLoginToken> GetLoginToken(string usernameOrEmail, string password,
                                                              CancellationToken ct = default)
            {
                // TryOperation wraps the helper call. A failure comes back as an Error whose
                // TranslatedException is rethrown here, and a null operation gives a null token.
                var loginOperation =
                    await QuadaDor.TryOperation(() => _quadaDorLoginHelper.GetLoginToken(usernameOrEmail, password,
                                                                                   QuadaDorApi, ct));

                var exception = loginOperation?.Error?.TranslatedException;
                if (exception != null)
                {
                    // On an authorization failure the session is logged out and the stored
                    // password cleared before rethrowing, so GetQuadaDorTokenAsync no longer finds
                    // the rejected password in Settings; LoginStateChanged fires with null first.
                    if (exception is AuthorizationException)
                        await LogoutOfQuadaDor(clearPassword: true);
                    throw exception;
                }

                return loginOperation?.Value;
            }

            #region OnAccessMethodStateChanged

            /// <summary>
            /// Handler for AccessMethod.StateChanged; it mirrors the new state into
            /// AccessMethodState, whose setter raises the change notifications.
            /// </summary>
            private void OnAccessMethodStateChanged(AccessMethodState prevState, AccessMethodState newState)
            {
                AccessMethodState = newState;
            }

            #endregion OnAccessMethodStateChanged

            #region Manage Access Method Fallback State

            private void SetAccessMethodFallbackState(AccessMethodType accessMethod)
            {
                _fellBackFromAccessMethodType = accessMethod;
            }

            private void ClearAccessMethodFallbackState()
            {
                _fellBackFromAccessMethodType = null;
            }

            /// <summary>
            /// Works in two modes. With no remembered type, a running method that has become
            /// unavailable is replaced by Touch and its type remembered. With a remembered type,
            /// the user is switched back as soon as that type is available again.
            /// </summary>
            private void OnAvailableAccessMethodsChanged(object sender, EventArgs e)
            {
                if (!_fellBackFromAccessMethodType.HasValue)
                {
                    if (AccessMethod == null)
                        return;

                    // Only fall back when the current access method is unavailable
                    if (_accessMethodTypeService.IsAccessMethodAvailable(AccessMethod.Type))
                        return;

                    _logger.LogTrace($"{AccessMethod.Type} has become unavailable. Falling back to {nameof(AccessMethodType.Touch)}");

                    // The remembered type is set after assigning Touch because that assignment,
                    // when Touch is available, clears the fallback state inside the setter; the
                    // reverse order would lose it.
                    var fallBackType = AccessMethodType;
                    AccessMethodType = AccessMethodType.Touch;
                    SetAccessMethodFallbackState(fallBackType);
                }
                else
                {
                    // Only switch back when the fallback method is available again
                    if (!_accessMethodTypeService.IsAccessMethodAvailable(_fellBackFromAccessMethodType.Value))
                        return;

                    _logger.LogTrace($"Requested access method is now available. Switching to {_fellBackFromAccessMethodType.Value}");

                    // Assigning the remembered type rebuilds and starts its access method through
                    // the setter.
                    AccessMethodType = _fellBackFromAccessMethodType.Value;
                    ClearAccessMethodFallbackState();
                }
            }

            #endregion Manage Access Method Fallback State

            private void OnSwitchEvent(int id, bool pressed)
            {
                // Forwarded only when an access method exists; under Touch there is none, so
                // switch input is ignored.
                AccessMethod?.OnSwitchEvent(new SwitchInfo(id, pressed));
            }

            private CancellationToken GetSyncPermissionsCancellationToken()
            {
                // A new source is created when none exists or the current one was cancelled, so
                // updates started after a cancellation do not begin already cancelled.
                if (_syncPermissionsCancellationTokenSource == null ||
                    _syncPermissionsCancellationTokenSource.IsCancellationRequested)
                {
                    _syncPermissionsCancellationTokenSource = new CancellationTokenSource();
                }

                return _syncPermissionsCancellationTokenSource.Token;
            }

            private void CleanupAccessSettingsBindings()
            {
                // Matches on the runtime type of AccessMethod, so it must run before AccessMethod
                // is cleared; with no method, as under Touch, no case matches and nothing is
                // disposed.
                switch (AccessMethod)
                {
                    case ScanningAccessMethod _:
                        _scanSettingsBindingContext?.Dispose();
                        _scanSettingsBindingContext = null;
                        break;
                    case TouchEnterAccessMethod _:
                        _touchEnterSettingsBindingContext?.Dispose();
                        _touchEnterSettingsBindingContext = null;
                        break;
                    case TouchExitAccessMethod _:
                        _touchExitSettingsBindingContext?.Dispose();
                        _touchExitSettingsBindingContext = null;
                        break;
                    case AuditoryTouchAccessMethod _:
                        _auditoryTouchSettingsBindingContext?.Dispose();
                        _auditoryTouchSettingsBindingContext = null;
                        break;
                    case MouseDwellAccessMethod _:
                        _mouseDwellSettingsBindingContext?.Dispose();
                        _mouseDwellSettingsBindingContext = null;
                        break;
                    case GazeSelectionAccessMethod _:
                        _gazeSelectionSettingsBindingContext?.Dispose();
                        _gazeSelectionSettingsBindingContext = null;
                        break;
                }
            }

            // Loosely coupled event to notify clients of login state change and provide them with
            // the corresponding login token that was involved in the change.
            public event OnLoginStateChanged LoginStateChanged;

            private void OnLoginStateChanged(QuadaDorLoginToken loginToken)
            {
                LoginStateChanged?.Invoke(this, loginToken);
            }

            public bool IsLoggedIn
            {
                get
                {
                    // Reads the token for the login server currently selected in GlobalSettings;
                    // the production and test servers each keep their own token, and a missing
                    // token counts as logged out.
                    var loginToken = GlobalSettings.GetCurrentSnapServer().UsesProductionLoginServer()
                                         ? _productionLoginToken
                                         : _testLoginToken;
                    return loginToken?.IsLoggedIn == true;
                }
            }

            public OnExternalQuadaDorLogin ExternalQuadaDorLogin
            {
                get => _onExternalQuadaDorLogin;
                set
                {
                    if (Equals(_onExternalQuadaDorLogin, value))
                        return;
                    _onExternalQuadaDorLogin = value;
                    OnPropertyChanged(nameof(ExternalQuadaDorLogin));
                }
            }

            // Get the current QuadaDor login token, refreshing it if it has expired.
            //
            // Returns null if no token could be obtained.
            public async Task<QuadaDorLoginToken> GetQuadaDorTokenAsync(CancellationToken ct = default)
            {
                // The token is chosen by the current server, and the original reference is kept so
                // the end can tell whether the token changed.
                QuadaDorLoginToken initialToken = GlobalSettings.GetCurrentSnapServer().UsesProductionLoginServer()
                    ? _productionLoginToken
                    : _testLoginToken;
                var loginToken = initialToken;

                if (loginToken == null)
                {
                    // we don't have a token so attempt to get one using stored credentials
                    var plainPassword = Utils.UnScramble(Settings.MyTbdPassword);
                    // Stored credentials are used only when no token is held, and a rejected
                    // password throws from GetLoginToken. This path persists no credentials and
                    // refreshes no product claims, unlike LoginToQuadaDorAsync.
                    if (plainPassword != null)
                    {
                        var unScrambledPassword = Encoding.UTF8.GetString(plainPassword, 0, plainPassword.Length);
                        loginToken = await GetLoginToken(Settings.MyTbdEmailAddress, unScrambledPassword, ct);
                    }
                }
                
                if (loginToken == null)
                    return null;

                // The helper gets the current token and a one-hour span; its result may be the
                // same object or a replacement.
                var updatedLoginToken = await _quadaDorLoginHelper.RefreshLoginTokenIfNecessary(loginToken, TimeSpan.FromHours(1),
                                                                                             QuadaDorApi, ct);
                // Only a different object is stored, in the slot for the current server, and
                // LoginStateChanged fires only if that token is logged in. Example: with no
                // initial token, a stored-credential login gives T and the refresh returns T; T
                // differs from null, so it is stored and the event fires. An unchanged token
                // stores nothing.
                if (!ReferenceEquals(updatedLoginToken, initialToken))
                {
                    if (!GlobalSettings.GetCurrentSnapServer().UsesProductionLoginServer())
                    {
                        _testLoginToken = updatedLoginToken;
                    }
                    else
                    {
                        _productionLoginToken = updatedLoginToken;
                    }
                    if (updatedLoginToken != null && updatedLoginToken.IsLoggedIn)
                        OnLoginStateChanged(updatedLoginToken);
                }

                return updatedLoginToken;
            }

            // Login to QuadaDor
            public async Task<QuadaDorLoginToken> LoginToQuadaDorAsync(string usernameOrEmail, string password,
                                                                 CancellationToken ct = default)
            {
                var token = await GetLoginToken(usernameOrEmail, password, ct);
                // While EnsureUserLoggedIn runs an external login, the token is handed back
                // untouched, because EnsureUserLoggedIn itself stores it, persists credentials,
                // refreshes claims and raises the event; doing it here as well would repeat those
                // steps.
                if (_inEnsureUserLoggedIn || token == null)
                    return token;

                if (!GlobalSettings.GetCurrentSnapServer().UsesProductionLoginServer())
                {
                    _testLoginToken = token;
                }
                else
                {
                    _productionLoginToken = token;
                }

                // The saved email comes from the token's login info rather than the argument, so a
                // login by username still stores the account's email.
                PersistUserCredentials(token.LatestLoginInfo.Email, password);

                // Get the product claims that will be used for this session
                await _snapProductTokenSource.RefreshProductClaimsAsync(ct);


                // Listeners run only after the product claims refresh has completed.
                OnLoginStateChanged(token);

                return token;
            }

            // Logout the QuadaDor session
            // Stored credentials are only cleared when requested
            public async Task LogoutOfQuadaDor(bool clearEmail = false, bool clearPassword = false)
            {
                // Both tokens are dropped regardless of the current server. Settings are saved
                // only when something was cleared, and LoginStateChanged fires with null after the
                // product claims are refreshed.
                _logger.LogInformation("Logging out of myTD");
                
                _testLoginToken = null;
                _productionLoginToken = null;
                if (clearEmail)
                    Settings.MyTbdEmailAddress = null;
                if (clearPassword)
                    Settings.MyTbdPassword = null;
                if (clearEmail || clearPassword)
                    Settings.Save();

                await _snapProductTokenSource.RefreshProductClaimsAsync();

                OnLoginStateChanged(null);
            }

            /// <summary>
            /// Determine whether the User is currently logged into QuadaDor. Where the user is currently not logged in and the external ExternalQuadaDorLogin is defined, that method is called in order to obtain login credentials.
            /// </summary>
            /// <param name="ct">A cancellation token used for login processing.</param>
            /// <returns>True means that the QuadaDor user is logged in and the login is current. False means that the QuadaDor user is either not logged in OR the login is expired, OR the ExternalQuadaDorLogin method returns a failed login operation.</returns>
            public async Task<bool> EnsureUserLoggedIn(CancellationToken ct = default)
            {
                // Ensure that either we're logged in already or we manage to login currently
                // We catch all exceptions so that any network or internal exception doesn't
                // cause an unhandled exception.
                QuadaDorLoginToken loginResult = null;
                // Any failure of the token lookup, including a rejected stored password, is
                // treated as not logged in.
                try
                {
                    loginResult = await GetQuadaDorTokenAsync(ct);
                }
                catch (Exception)
                {
                }

                if (loginResult != null && loginResult.IsLoggedIn)
                    return true;

                if (ExternalQuadaDorLogin == null)
                    return false;

                // The flag makes LoginToQuadaDorAsync, if the callback calls it, return the token
                // without storing it. The finally block resets it even when the callback throws,
                // and such an exception reaches the caller because only the first stage is caught.
                _inEnsureUserLoggedIn = true;
                QuadaDorLoginToken externalLoginResult;
                try
                {
                    externalLoginResult = await ExternalQuadaDorLogin?.Invoke(this, ct);
                }
                finally
                {
                    _inEnsureUserLoggedIn = false;
                }

                if (externalLoginResult == null || !externalLoginResult.IsLoggedIn)
                    return false;

                // The external result is stored, its email and password persisted, claims
                // refreshed and the event raised, in the same order as LoginToQuadaDorAsync.
                if (!GlobalSettings.GetCurrentSnapServer().UsesProductionLoginServer())
                {
                    _testLoginToken = externalLoginResult;
                }
                else
                {
                    _productionLoginToken = externalLoginResult;
                }

                PersistUserCredentials(externalLoginResult.LatestLoginInfo.Email, externalLoginResult.Password);
                await _snapProductTokenSource.RefreshProductClaimsAsync(ct);
                OnLoginStateChanged(externalLoginResult);
                return true;
            }

            public Task RefreshProductClaimsAsync(CancellationToken ct = default)
            {
                return _snapProductTokenSource.RefreshProductClaimsAsync(ct);
            }

            /// <summary>
            /// Create a new QuadaDor user account with the given email and password.
            /// If the operation succeeds, any credentials that may have been stored
            /// are updated to match the new account.
            /// </summary>
            /// <param name="emailAddress">The email address to be associated with the QuadaDor account.</param>
            /// <param name="password">The password to be associated with the QuadaDor account.</param>
            /// <param name="ct">A cancellation token used for processing this asynchronous call.</param>
            public async Task CreateQuadaDorAccountAsync(string emailAddress, string password, CancellationToken ct = default)
            {
                // Credentials are persisted only after the account call completes without
                // throwing; no token is obtained, so this does not log the user in.
                await QuadaDorApi.CreateUserAccountAsync(emailAddress, password, ct);
                PersistUserCredentials(emailAddress, password);
            }

            /// <summary>
            /// Initiate a QuadaDor password reset.
            ///
            /// This call returns after emailing the user instructions and a link
            /// that will allow the user to change their QuadaDor password. Other than
            /// that, this method doesn't affect the login token.
            /// </summary>
            /// <param name="emailAddress">The email address of the account to reset the password of.</param>
            /// <param name="ct">A cancellation token used for processing this asynchronous call.</param>
            public async Task ResetQuadaDorPasswordAsync(string emailAddress, CancellationToken ct = default)
            {
                // The stored email is kept; only the password is cleared, and only once the reset
                // request completes without throwing.
                await QuadaDorApi.ResetPasswordAsync(emailAddress, ct);

                // Clear the stored QuadaDor password once it has been reset
                Settings.MyTbdPassword = null;
                Settings.Save();
            }

            public ISyncPermissionsCache SyncPermissionsCache => _syncPermissionsCache;

            #region Ancillary, non-singleton definitions and methods

            /// <summary>
            /// Returns the sync permissions cache entry for <paramref name="pageSetGuid"/>.
            /// This method should only be called when the guid
            /// is expected to be present.
            /// </summary>
            /// <returns>
            /// The newly created or updated cache entry for <paramref name="pageSetGuid"/>.
            /// </returns>
            public async Task<OperationResult<SyncPermissionsInfo>> UpdateSyncPermissionsCacheAsync(Guid pageSetGuid, CancellationToken ct = default)
            {
                // The linked token cancels when either the caller's token or the shared
                // sync-permissions source is cancelled, as Dispose does; the linked source is
                // disposed when the call ends.
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, GetSyncPermissionsCancellationToken()))
                {
                    return await _syncPermissionsCache.AddOrUpdateEntryAsync(pageSetGuid, linkedCts.Token);
                }
            }

            public async Task UpdateSyncPermissionsCacheAsync(CancellationToken ct = default)
            {
                // A call arriving while a full update runs returns at once without waiting for it;
                // the flag is cleared in finally so a failed update does not block later ones.
                if (_syncPermissionsUpdateInProgress)
                {
                    // We can ignore this call, as we have already queued full update.
                    return;
                }

                _syncPermissionsUpdateInProgress = true;

                try
                {
                    using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, GetSyncPermissionsCancellationToken()))
                    {
                        // Every page set id in the user's list is passed to the cache in one
                        // update.
                        await _syncPermissionsCache.UpdateAsync(_pageSets.Select(x => x.UniqueId), linkedCts.Token);
                    }
                }
                finally
                {
                    _syncPermissionsUpdateInProgress = false;
                }
            }

            #endregion

            #region Ancillary, non-singleton property definitions

            public bool ButtonUsageModelingMode
            {
                get => _buttonUsageModelingMode;
                set
                {
                    if (_buttonUsageModelingMode == value)
                        return;
                    _buttonUsageModelingMode = value;
                    OnPropertyChanged(nameof(ButtonUsageModelingMode));
                }
            }

            public ButtonUsageCountViewMode ButtonUsageCountViewMode
            {
                get => _buttonUsageCountViewMode;
                set
                {
                    if (_buttonUsageCountViewMode == value)
                        return;
                    _buttonUsageCountViewMode = value;
                    OnPropertyChanged(nameof(ButtonUsageCountViewMode));
                }
            }

            public DateTime ButtonUsageCountPeriodStart
            {
                get
                {
                    // An unset start defaults on first read to midnight seven days before today;
                    // assigning default(DateTime) brings that default back on the next read.
                    // Filling the default raises no change notification.
                    if (_buttonUsageCountPeriodStart == default(DateTime))
                        _buttonUsageCountPeriodStart = DateTime.Now.Date.AddDays(-7);

                    return _buttonUsageCountPeriodStart;
                }
                set
                {
                    if (DateTime.Equals(_buttonUsageCountPeriodStart, value))
                        return;
                    _buttonUsageCountPeriodStart = value;
                    OnPropertyChanged(nameof(ButtonUsageCountPeriodStart));
                }
            }

            public DateTime ButtonUsageCountPeriodEnd
            {
                get
                {
                    // An unset end defaults to one second before the next midnight, so the default
                    // range spans the last seven days plus all of today.
                    if (_buttonUsageCountPeriodEnd == default(DateTime))
                        _buttonUsageCountPeriodEnd = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    return _buttonUsageCountPeriodEnd;
                }
                set
                {
                    if (DateTime.Equals(_buttonUsageCountPeriodEnd, value))
                        return;
                    _buttonUsageCountPeriodEnd = value;
                    OnPropertyChanged(nameof(ButtonUsageCountPeriodEnd));
                }
            }

            /// <summary>
            /// The private setters here and below raise PropertyChanged only on a real change;
            /// Dispose releases each of these objects and sets it to null.
            /// </summary>
            public IQuadaDorUserEventTracker EventTracker
            {
                get => _eventTracker;
                private set
                {
                    if (Equals(_eventTracker, value))
                        return;
                    _eventTracker = value;
                    OnPropertyChanged(nameof(EventTracker));
                }
            }

            public GoogleAuthorizer GoogleAuthorizer
            {
                get => _googleAuthorizer;
                private set
                {
                    if (Equals(_googleAuthorizer, value))
                        return;
                    _googleAuthorizer = value;
                    OnPropertyChanged(nameof(GoogleAuthorizer));
                }
            }

            public IAtlasLibraryService AtlasLibraryService
            {
                get => _atlasLibraryService;
                private set
                {
                    if (Equals(_atlasLibraryService, value))
                        return;
                    _atlasLibraryService = value;
                    OnPropertyChanged(nameof(AtlasLibraryService));
                }
            }

            #endregion
        }
        #endregion // LocalUser class
    }
}
