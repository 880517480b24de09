/*
 * Represents one local user, opened from a folder on disk, and exposes that user's settings, page
 * sets, voices and related services. The constructor checks the descriptor and folder and sorts
 * the folder's files by extension. It creates a settings record if none exists, sets up the
 * product token, library, sync-permission, event-tracking and switch services, and then migrates
 * the user database. Settings, voice collections and pronunciation exception collections are read
 * through the SQLite connection this class owns and are cached after first use. Page set
 * operations move files into the user's root folder, keep the observable _pageSets list in step,
 * and queue sync-permission cache updates without awaiting them.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Services;
using Snap.Core.Atlas.Services.Impl;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.EntityModel.PronunciationExceptions;
using Snap.Core.EventTracking.UserEvents;
using Snap.Core.GoogleAuthorization;
using Snap.Core.Http;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.DataStructures;
using Briteza.Device;
using Briteza.HardwareInfo;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using IProductSource = Snap.Core.ProductManagement.IProductSource;

namespace Snap.Core.Services.Impl
{
    public partial class LocalUserService : IUserService, INotifyPropertyChanged
    {
        private partial class LocalUser : ConnectionOwner<SQLite.Net.SQLiteConnection>, IUser, IPageSetManagement,
            ICredentialsStore, ILanguageModelProvider, IPronunciationExceptionCollectionProvider, INotifyPropertyChanged
        {
            #region Constants and Read-Only Fields

            /// <summary>
            /// Resolved when the field is initialised, so it is available before the constructor
            /// body runs.
            /// </summary>
            private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<LocalUser>>();

            private readonly QuadaDorLoginHelper _quadaDorLoginHelper;
            private readonly IAccessMethodTypeService _accessMethodTypeService;

            private readonly IFileStore _fileStore;

            private readonly Dictionary<string, ILanguageModel> _languageModels =
                new Dictionary<string, ILanguageModel>();

            /// <summary>
            /// The user's folder: usersPath combined with the descriptor's UniqueId. Page set,
            /// settings, receipt and cache files are all placed here.
            /// </summary>
            private readonly string _rootPath;
            /// <summary>
            /// Set either by the constructor's file scan or, if the scan finds nothing, to
            /// SettingsFileName under _rootPath.
            /// </summary>
            private readonly string _settingsFilePath;

            private readonly SnapProductTokenSource _snapProductTokenSource;
            private readonly ISwitchService _switchService;

            /// <summary>
            /// Backing list for the read-only PageSets wrapper, so every add, remove or replace
            /// here is seen by PageSets observers.
            /// </summary>
            private readonly ObservableCollection<IPageSetDescriptor> _pageSets =
                new ObservableCollection<IPageSetDescriptor>();

            /// <summary>
            /// Holds one PronunciationExceptionCollection per PronunciationGroup, filled on demand
            /// by GetPronunciationExceptionCollection.
            /// </summary>
            private readonly ObjectCache<PronunciationGroup, PronunciationExceptionCollection> _pronunciationExceptions =
                new ObjectCache<PronunciationGroup, PronunciationExceptionCollection>();

            private readonly string _usersDirectoryPath;

            #endregion

            #region Fields

            private IAtlasLocalLibraryService _atlasLocalLibraryService;
            private IAtlasRemoteLibraryService _atlasRemoteLibraryService;
            private VoiceCollection _audioFeedbackVoices;
            private SimpleOneWayBindingContext<AuditoryTouchAccessMethod, Snap.Core.EntityModel.UserSettings> _auditoryTouchSettingsBindingContext;
            private AccessMethodType? _fellBackFromAccessMethodType;
            private SimpleOneWayBindingContext<GazeSelectionAccessMethod, Snap.Core.EntityModel.UserSettings> _gazeSelectionSettingsBindingContext;
            private IGlobalSettings _globalSettings;
            private IHttpClientProvider _httpClientProvider;
            private bool _inEnsureUserLoggedIn;
            private AccessMethodType _localUserAccessMethodType;
            private SimpleOneWayBindingContext<MouseDwellAccessMethod, Snap.Core.EntityModel.UserSettings> _mouseDwellSettingsBindingContext;
            private QuadaDorApi _quadaDorApi;
            private Snap.Core.EntityModel.PageSet _pageSet;
            private QuadaDorLoginToken _productionLoginToken;
            private SimpleOneWayBindingContext<ScanningAccessMethod, Snap.Core.EntityModel.UserSettings> _scanSettingsBindingContext;
            private Snap.Core.EntityModel.UserSettings _settings;
            private VoiceCollection _speechVoices;
            private SqliteSyncPermissionsCache _syncPermissionsCache;
            private CancellationTokenSource _syncPermissionsCancellationTokenSource;
            private bool _syncPermissionsUpdateInProgress;
            private QuadaDorLoginToken _testLoginToken;
            private SimpleOneWayBindingContext<TouchEnterAccessMethod, Snap.Core.EntityModel.UserSettings> _touchEnterSettingsBindingContext;
            private SimpleOneWayBindingContext<TouchExitAccessMethod, Snap.Core.EntityModel.UserSettings> _touchExitSettingsBindingContext;
            /// <summary>
            /// The access method type used to filter the AudioFeedbackVoices query. Changing it
            /// through UserSettingsAccessMethodType drops the cached audio voices.
            /// </summary>
            private AccessMethodType _userSettingsAccessMethodType;
            /// <summary>
            /// Rebuilt each time the Settings getter loads settings from the database.
            /// </summary>
            private SimpleOneWayBindingContext<LocalUser, Snap.Core.EntityModel.UserSettings> _userSettingsBindingContext;
            private IUserDescriptor _descriptor;
            private AccessMethodState _accessMethodState;
            private IAccessMethod _accessMethod;
            private OnExternalQuadaDorLogin _onExternalQuadaDorLogin;
            private bool _navigationTypeInConflict;
            private bool _buttonUsageModelingMode;
            private ButtonUsageCountViewMode _buttonUsageCountViewMode;
            private DateTime _buttonUsageCountPeriodStart;
            private DateTime _buttonUsageCountPeriodEnd;
            private IQuadaDorUserEventTracker _eventTracker;
            private GoogleAuthorizer _googleAuthorizer;
            private IAtlasLibraryService _atlasLibraryService;
            private VisualTimerModel _visualTimer;
            private ILanguageModel _languageModel;

            #endregion

            /// <summary>
            /// Throws InvalidOperationException when the descriptor is null, the user folder is
            /// missing, or the folder holds no page set file.
            /// </summary>
            public LocalUser(LocalUserDescriptor descriptor, IFileStore fs, string usersPath)
            {
                _fileStore = fs;
                // The descriptor must be non-null because its UniqueId names the user's folder.
                if (descriptor == null)
                {
                    throw new InvalidOperationException("Attempt to open a user with an invalid descriptor.");
                }

                _usersDirectoryPath = usersPath;
                _rootPath = Path.Combine(_usersDirectoryPath, descriptor.UniqueId.ToString());

                // The folder must already exist; the constructor never creates it.
                if (!_fileStore.FolderExists(_rootPath))
                {
                    throw new InvalidOperationException("Attempt to open a user with an invalid path.");
                }

                // These hardware and app identity values are used only for the
                // SnapProductTokenSource built below.
                var hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
                var hardwareId = hardwareInfo.HardwareIdentifier.Identifier;
                var appName = CoreIoc.Provider.Resolve<ISnapAppIdentitiesDelegate>().QuadaDorAppName;
                var deviceType = hardwareInfo.GetMyTdDeviceType();
                var deviceName = CoreIoc.Provider.Resolve<IDevice>().GetInfo().Name;

                Descriptor = descriptor;

                // One pass over the folder sorts files by an exact, case-sensitive extension
                // match, so a file whose extension differs only in letter case is ignored. If
                // several settings files are found, the last one enumerated wins.
                foreach (var filePath in _fileStore.GetFilesIn(_rootPath))
                {
                    var ext = Path.GetExtension(filePath);

                    if (string.Equals(ext, PageSetFileExtension, StringComparison.Ordinal))
                    {
                        _pageSets.Add(new LocalPageSetDescriptor(filePath));
                    }
                    else if (string.Equals(ext, SettingsFileExtension, StringComparison.Ordinal))
                    {
                        _settingsFilePath = filePath;
                    }
                    else if (string.Equals(ext, PowerUserFileExtension, StringComparison.Ordinal))
                    {
                        // A power-user file in any opened user's folder turns on the global
                        // power-user setting, not a per-user one.
                        GlobalSettings.PowerUser.IsEnabled = true;
                    }
                }

                if (_pageSets.Count == 0)
                {
                    throw new InvalidOperationException("Attempt to open a user that does not contain a pageset.");
                }

                PageSets = new ReadOnlyObservableCollection<IPageSetDescriptor>(_pageSets);

                var createUserSettings = false;

                // When the scan found no settings file, the default path is used and a fresh
                // settings record is created.
                if (string.IsNullOrEmpty(_settingsFilePath))
                {
                    _settingsFilePath = Path.Combine(_rootPath, SettingsFileName);
                    createUserSettings = true;
                }

                if (createUserSettings)
                {
                    var settings = UserSettings.Factory();
                    settings.Name = descriptor.FriendlyName;
                    // The connection owner must be set before Save, so that the new record is
                    // written to this user's database.
                    settings.__InternalSetConnectionOwner(this);
                    settings.Save(true);
                }

                _quadaDorLoginHelper = CoreIoc.Provider.Resolve<QuadaDorLoginHelper>();
                _accessMethodTypeService = CoreIoc.Provider.Resolve<IAccessMethodTypeService>();

                _accessMethodTypeService.OnAvailableAccessMethodsChanged += OnAvailableAccessMethodsChanged;

                // The accessory service is optional; if it is not registered, the out value is
                // passed on as resolved.
                CoreIoc.Provider.TryResolve<IHardwareAccessoryService>(out var accessoryService);

                // The first read of HttpClientProvider happens here, so the HTTP provider is
                // resolved during construction. The receipt file lives inside the user's folder.
                _snapProductTokenSource = new SnapProductTokenSource(
                    new QuadaDorProductTokenServer(HttpClientProvider),
                    accessoryService,
                    Path.Combine(_rootPath, MyTbdReceiptFileName),
                    hardwareId, appName, deviceType, deviceName
                );

                var atlasDownloadManager = CoreIoc.Provider.Resolve<IWebFileDownloadService>();
                var atlasHttpClientProviderFactory = CoreIoc.Provider.Resolve<IAtlasServicesHttpClientProviderFactory>();
                var atlasLibraryPlayerFactory = CoreIoc.Provider.Resolve<IBritezaAtlasPlayerFactory>();

                // The remote and local library services both receive this user and are combined
                // into the single AtlasLibraryService.
                _atlasRemoteLibraryService = new AtlasRemoteLibraryService(this,atlasDownloadManager, atlasHttpClientProviderFactory);
                _atlasLocalLibraryService = new AtlasLocalLibraryService(this);

                AtlasLibraryService = new AtlasLibraryService(this, _atlasRemoteLibraryService, _atlasLocalLibraryService, atlasLibraryPlayerFactory);

                // Sync permissions are cached in their own file under the user's folder.
                _syncPermissionsCache = new SqliteSyncPermissionsCache(this, Path.Combine(_rootPath, SyncPermissionsCacheFileName));

                EventTracker = new CloudUserEventTracker(this);
                GoogleAuthorizer = new GoogleAuthorizer(_rootPath);

                var mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
                // The lambda reads Settings each time it is called, so the timer follows the
                // user's current speech output device.
                VisualTimer = new VisualTimerModel(mainThreadDispatcher,
                    () => Settings.SpeechOutputDeviceId);

                _switchService = CoreIoc.Provider.Resolve<ISwitchService>();
                _switchService.SwitchEvent += OnSwitchEvent;

                // Migration runs last, after every service above has been created.
                MigrateUserDBToLatest(this);
            }

            /// <summary>
            /// Resolved on first use and then reused.
            /// </summary>
            private IGlobalSettings GlobalSettings => _globalSettings ?? (_globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>());

            public bool PowerUser => GlobalSettings.PowerUser.IsEnabled;

            #region IUser Properties

            /// <summary>
            /// The setter does nothing when the value is unchanged. Otherwise it clears the cached
            /// audio feedback voices so the next read of AudioFeedbackVoices requeries with the new
            /// type, and raises both change notifications.
            /// </summary>
            private AccessMethodType UserSettingsAccessMethodType
            {
                get => _userSettingsAccessMethodType;
                set
                {
                    if (_userSettingsAccessMethodType == value)
                    {
                        return;
                    }

                    _audioFeedbackVoices = null;
                    _userSettingsAccessMethodType = value;

                    OnPropertyChanged(nameof(AudioFeedbackVoices));
                    OnPropertyChanged(nameof(UserSettingsAccessMethodType));
                }
            }

            /// <summary>
            /// Resolved on first use and then cached.
            /// </summary>
            private QuadaDorApi QuadaDorApi => _quadaDorApi ?? (_quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>());

            private IHttpClientProvider HttpClientProvider =>
                _httpClientProvider ?? (_httpClientProvider = CoreIoc.Provider.Resolve<IHttpClientProvider>());

            /// <summary>
            /// Creates the collection for a group on first request, using the settings' connection
            /// owner, and returns the same instance on later calls.
            /// </summary>
            PronunciationExceptionCollection
                IPronunciationExceptionCollectionProvider.GetPronunciationExceptionCollection(PronunciationGroup forGroup)
            {
                return _pronunciationExceptions.Get(forGroup,
                    () => new PronunciationExceptionCollection(Settings.ConnectionOwner, forGroup));
            }

            public IUserDescriptor Descriptor
            {
                get => _descriptor;
                // Raises PropertyChanged only when the new value is not equal to the current one.
                private set
                {
                    if (Equals(_descriptor, value))
                    {
                        return;
                    }

                    _descriptor = value;
                    OnPropertyChanged(nameof(Descriptor));
                }
            }

            public IProductSource ProductSource => _snapProductTokenSource;

            public Snap.Core.EntityModel.PageSet PageSet
            {
                get => _pageSet;
                // On a real change, the setter raises NavigationTypeInConflict and PageSet
                // notifications and saves the new page set's UniqueId into Settings.PageSetGuid.
                // It disposes the previous page set only after the new one is in place and the
                // settings are saved.
                private set
                {
                    if (Equals(_pageSet, value))
                    {
                        return;
                    }

                    var oldPageSet = _pageSet;

                    _pageSet = value;

                    OnPropertyChanged(nameof(NavigationTypeInConflict));
                    OnPropertyChanged(nameof(PageSet));

                    Settings.PageSetGuid = _pageSet.UniqueId;
                    Settings.Save(true);

                    oldPageSet?.Dispose();
                }
            }

            public Snap.Core.EntityModel.UserSettings Settings
            {
                // Returns the cached settings once loaded. Otherwise it reads the first
                // UserSettings row through Execute. If that throws, the exception is ignored and
                // _settings stays null, so a later read tries again. The binding context is
                // rebuilt after each load attempt.
                get
                {
                    if (_settings != null)
                    {
                        return _settings;
                    }

                    try
                    {
                        Execute(db =>
                        {
                            _settings = db.Table<Snap.Core.EntityModel.UserSettings>().First();
                            _settings.__InternalSetConnectionOwner(this);
                            db.CreateTable<Snap.Core.EntityModel.UserSettings>();
                        });
                    }
                    catch (Exception)
                    {
                    }

                    _userSettingsBindingContext =
                        new SimpleOneWayBindingContext<LocalUser, Snap.Core.EntityModel.UserSettings>(
                            this, _settings, UserSettingsBindingDescription);

                    return _settings;
                }
            }

            public ReadOnlyObservableCollection<IPageSetDescriptor> PageSets { get; }

            #endregion

            #region PageSet stuff

            /// <summary>
            /// Sets the currently opened page set.
            /// </summary>
            /// <param name="descriptor">The descriptor for the pageset to be opened.</param>
            public bool SetCurrentPageSet(IPageSetDescriptor descriptor,
                PageSetMode mode = PageSetMode.Use)
            {
                // A null descriptor returns false. If the requested page set is already open, the
                // method returns true without reopening it.
                if (descriptor == null)
                {
                    return false;
                }

                if ((PageSet != null) && PageSet.UniqueId == descriptor.UniqueId)
                {
                    return true;
                }

                // Opens the page set with an auto-backup migration callback built from this user's
                // descriptor and the file path, and applies the requested mode before assignment.
                var ps = new Snap.Core.EntityModel.PageSet(descriptor, this,
                    new PageSetAutoBackupMigrationCallback(Descriptor, descriptor.FilePath))
                {
                    Mode = mode
                };

                // Assigning through the PageSet setter saves the page set GUID in settings and
                // disposes the previously open page set.
                PageSet = ps;
                RefreshPageSetDescriptorIfNecessary(ps.GetDescriptor());

                return true;
            }

            /// <summary>
            /// Disposes and clears the field directly instead of going through the PageSet setter.
            /// No change notification is raised, and Settings.PageSetGuid keeps its old value.
            /// </summary>
            public bool CloseCurrentPageSet()
            {
                if (_pageSet == null)
                {
                    return false;
                }

                _pageSet.Dispose();
                _pageSet = null;

                return true;
            }

            /// <summary>
            /// Builds the path from the name and replaces any extension, so "Home" or "Home.txt"
            /// both become Home plus PageSetFileExtension in the user's folder. Returns null if
            /// that file already exists. The returned descriptor is not added to _pageSets here.
            /// </summary>
            public IPageSetDescriptor CreatePageSet(string pageSetName)
            {
                var pageSetFilePath = Path.Combine(_rootPath, pageSetName);
                pageSetFilePath = Path.ChangeExtension(pageSetFilePath, PageSetFileExtension);

                if (_fileStore.Exists(pageSetFilePath))
                {
                    return null;
                }

                // Prepopulate the page set file with default settings
                using (new Snap.Core.EntityModel.PageSet(pageSetFilePath, null, null))
                {
                }

                return new LocalPageSetDescriptor(pageSetFilePath);
            }

            /// <summary>
            /// Installs a copy of a page set under a fresh GUID. With createTempFile, the source is
            /// first copied to the temp directory, so initialisation and the final move work on the
            /// copy and leave the original untouched. Without it, the source file itself is
            /// initialised and moved.
            /// </summary>
            public IPageSetDescriptor InstallPageSet(IPageSetDescriptor descriptor, string newPageSetFriendlyName,
                bool runPageSetSetup, bool createTempFile)
            {
                var uniqueId = Guid.NewGuid();
                var sourceFilePath = descriptor.FilePath;

                if (createTempFile)
                {
                    sourceFilePath = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().TempDir,
                        uniqueId + PageSetFileExtension);

                    if (!_fileStore.TryCopy(descriptor.FilePath, sourceFilePath))
                    {
                        _logger.LogError(
                            $"Failed to copy page set ({descriptor.FilePath}) to temp directory ({sourceFilePath})");

                        return null;
                    }
                }

                // The last argument is true when the settings have an active navigation type other
                // than the default value.
                var copyInfo = new LocalPageSetDescriptor.PageSetCopyInfo(uniqueId, newPageSetFriendlyName, null, null,
                    AccessMethodHelper.GetActiveNavigationType(Settings) != default);

                var setupInfo = new LocalPageSetDescriptor.PageSetSetupInfo(Settings.AccessMethodType,
                    AutoDiversity.GetSymbolColorsForPageSet(descriptor));

                // Setup info, built from the user's access method and symbol colours, is passed
                // only when runPageSetSetup is true; otherwise null is passed.
                LocalPageSetDescriptor.InitializePageSetCopy(sourceFilePath, this, copyInfo,
                    runPageSetSetup ? setupInfo : default(LocalPageSetDescriptor.PageSetSetupInfo?));

                // The destination file name is the new GUID, so it cannot clash with an existing
                // page set name.
                var destinationFilePath = Path.Combine(_rootPath, uniqueId + PageSetFileExtension);

                if (_fileStore.TryMove(sourceFilePath, destinationFilePath))
                {
                    var newDescriptor = new LocalPageSetDescriptor(destinationFilePath);
                    _pageSets.Add(newDescriptor);
                    // The cache update is started but not awaited; FireAndForget hands any failure
                    // to the logger.
                    _syncPermissionsCache.AddOrUpdateEntryAsync(newDescriptor.UniqueId, GetSyncPermissionsCancellationToken())
                        .FireAndForget(_logger);

                    return newDescriptor;
                }

                _logger.LogError(
                    $"Failed to move temp page set ({sourceFilePath}) to user's directory ({destinationFilePath})");

                return null;
            }

            /// <summary>
            /// Works only for descriptors already in _pageSets and returns null otherwise. The file
            /// is renamed to match the new ID, and the list entry at the same index is replaced, so
            /// observers see a replacement rather than a remove and an add.
            /// </summary>
            public IPageSetDescriptor AssignNewPageSetId(IPageSetDescriptor descriptor)
            {
                var originalDescriptorIndex = _pageSets.IndexOf(descriptor);

                if (originalDescriptorIndex < 0)
                {
                    return null;
                }

                var newDescriptor = LocalPageSetDescriptor.AssignNewPageSetId(descriptor);

                try
                {
                    // If the page set being renamed is the one currently open, the file is moved
                    // while the page set is closed. It is then reopened under the new descriptor
                    // in its previous mode.
                    if (_pageSet != null && _pageSet.UniqueId.Equals(descriptor.UniqueId))
                    {
                        _pageSet.ExecuteClosed(() =>
                        {
                            File.Move(descriptor.FilePath, newDescriptor.FilePath);
                        });

                        SetCurrentPageSet(newDescriptor, _pageSet.Mode);
                    }
                    else
                    {
                        File.Move(descriptor.FilePath, newDescriptor.FilePath);
                    }
                }
                catch (IOException e)
                {
                    // After an IOException, the list entry and cache update use a descriptor
                    // rebuilt from the original file path.
                    _logger.LogError(e, "Failed to rename page set when assigning new ID");
                    // Revert to the original descriptor if we somehow got gunked up during the renaming.
                    newDescriptor = new LocalPageSetDescriptor(descriptor.FilePath);
                }

                _pageSets[originalDescriptorIndex] = newDescriptor;
                _syncPermissionsCache.AddOrUpdateEntryAsync(newDescriptor.UniqueId, GetSyncPermissionsCancellationToken())
                    .FireAndForget(_logger);

                return newDescriptor;
            }

            /// <summary>
            /// Moves the file into the user's folder under the descriptor's existing UniqueId,
            /// unlike InstallPageSet, which assigns a new GUID. Returns the new descriptor, or null
            /// if the move fails.
            /// </summary>
            public IPageSetDescriptor AddPageSet(IPageSetDescriptor descriptor)
            {
                var sourcePath = descriptor.FilePath;
                var targetPath = Path.Combine(_rootPath, descriptor.UniqueId + PageSetFileExtension);

                if (_fileStore.TryMove(sourcePath, targetPath))
                {
                    var newDescriptor = new LocalPageSetDescriptor(targetPath);
                    _pageSets.Add(newDescriptor);
                    _syncPermissionsCache.AddOrUpdateEntryAsync(newDescriptor.UniqueId, GetSyncPermissionsCancellationToken())
                        .FireAndForget(_logger);

                    return newDescriptor;
                }

                _logger.LogError($"Failed to move page set ({sourcePath}) to user directory ({targetPath})");

                return null;
            }

            /// <summary>
            /// Returns false for a null descriptor, for the currently open page set, or for a
            /// descriptor not in _pageSets. Otherwise it removes the cache entry, any
            /// restore-points folder (recursively) and the page set file.
            /// </summary>
            public bool DeletePageSet(IPageSetDescriptor descriptor)
            {
                if (descriptor == null)
                {
                    return false;
                }

                if ((PageSet != null) && PageSet.UniqueId == descriptor.UniqueId)
                {
                    return false;
                }

                if (!_pageSets.Remove(descriptor))
                {
                    return false;
                }

                _syncPermissionsCache.RemoveEntry(descriptor.UniqueId);

                string restorePointsFolder = Descriptor.GetSyncRestorePointsFolder(descriptor);
                if (_fileStore.FolderExists(restorePointsFolder))
                {
                    _fileStore.TryDeleteFolder(restorePointsFolder, true);
                }

                _fileStore.DeleteFile(descriptor.FilePath);

                return true;
            }

            /// <summary>
            /// Rejects page sets whose schema version is newer than
            /// SnapVersions.PageSetSchemaVersion. Otherwise the descriptor is added as given,
            /// without moving or copying its file.
            /// </summary>
            public void PowerUserLinkPageSet(IPageSetDescriptor descriptor)
            {
                if (descriptor.SchemaVersion > SnapVersions.PageSetSchemaVersion)
                {
                    throw new PageSetNewerSchemaException(descriptor.SchemaVersion);
                }

                _pageSets.Add(descriptor);
            }

            /// <summary>
            /// Only removes the descriptor from the list; the page set file stays on disk.
            /// </summary>
            public void PowerUserUnlinkPageSet(IPageSetDescriptor descriptor)
            {
                _pageSets.Remove(descriptor);
            }

            #endregion

            #region IVoiceSource Properties

            /// <summary>
            /// Built once from voices whose AccessMethod is null. If no row has both AccessMethod
            /// and Language null, or no rows match at all, a generic voice is appended. For
            /// example, rows that exist only for specific languages still get the generic voice
            /// added.
            /// </summary>
            public Snap.Core.EntityModel.IVoiceCollection SpeechVoices
            {
                get
                {
                    if (_speechVoices != null)
                    {
                        return _speechVoices;
                    }

                    _speechVoices = VoiceCollection.Factory(Settings.ConnectionOwner, this, (db =>
                    {
                        var languageFallbackVoice = (db.Query<Snap.Core.EntityModel.Voice>(
                                    "SELECT * FROM Voice WHERE AccessMethod IS NULL AND Language IS NULL")
                                .FirstOrDefault());

                        var queryResult =
                            db.Query<Snap.Core.EntityModel.Voice>("SELECT * FROM Voice WHERE AccessMethod IS NULL");

                        if (languageFallbackVoice == null || queryResult.Count == 0)
                        {
                            _logger.LogInformation(
                                "No voices (including fallback voice) found for the user's speaking voice collection; using a generic fallback voice.");
                            queryResult.Add(VoiceCollection.FactoryLanguageGenericVoice(null));
                        }

                        return queryResult;
                    }));

                    return _speechVoices;
                }
            }

            /// <summary>
            /// Built once per access method type and cleared when UserSettingsAccessMethodType
            /// changes. The list holds every voice with both AccessMethod and Language set, plus
            /// the row whose AccessMethod matches the current type and whose Language is null.
            /// </summary>
            public Snap.Core.EntityModel.IVoiceCollection AudioFeedbackVoices
            {
                get
                {
                    if (_audioFeedbackVoices != null)
                    {
                        return _audioFeedbackVoices;
                    }

                    _audioFeedbackVoices = VoiceCollection.Factory(Settings.ConnectionOwner, this, (db =>
                    {
                        var languageFallbackVoice =
                            (db.Query<Snap.Core.EntityModel.Voice>(
                                    $"SELECT * FROM {Snap.Core.EntityModel.Voice.TableName} WHERE {nameof(Snap.Core.EntityModel.Voice.AccessMethod)} IS ? AND {nameof(Snap.Core.EntityModel.Voice.Language)} IS NULL",
                                    (int) _userSettingsAccessMethodType)
                                .FirstOrDefault());

                        var queryResult = db.Query<Snap.Core.EntityModel.Voice>(
                            "SELECT * FROM Voice WHERE AccessMethod IS NOT NULL AND Language IS NOT NULL");

                        // Once the fallback row has been appended, queryResult is not empty, so
                        // the generic voice below is added only when no fallback row was found.
                        if (languageFallbackVoice != null)
                        {
                            queryResult.Add(languageFallbackVoice);
                        }

                        if (languageFallbackVoice == null || queryResult.Count == 0)
                        {
                            // The information message is logged only when an access method is
                            // present; the generic voice is added either way.
                            if (AccessMethod != null)
                            {
                                _logger.LogInformation(
                                    "No voices (including fallback voice) found for this user's access method voice collection; using a generic fallback voice.");
                            }

                            var fallbackFallback = VoiceCollection.FactoryLanguageGenericVoice(null);
                            // The generic voice is tagged with the current access method type so
                            // that it belongs to this access method's collection.
                            fallbackFallback.AccessMethod = _userSettingsAccessMethodType;
                            queryResult.Add(fallbackFallback);
                        }

                        return queryResult;
                    }));

                    return _audioFeedbackVoices;
                }
            }

            #endregion
        }
    }
}
