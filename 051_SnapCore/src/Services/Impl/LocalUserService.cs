/*
 * Manages the local user profiles kept as folders under the app's Users directory: it discovers
 * them at construction, exposes them as an observable list, and creates, renames, deletes, backs
 * up and restores them. Each user folder holds a SQLite settings file and page set files. A static
 * migration routine upgrades a settings database step by step to SnapVersions.UserVersion before a
 * restored user is installed. Switching users goes through SetCurrentUser, which opens a
 * LocalUser, picks its page set and swaps it into CurrentUser, disposing the previous one. Backup
 * and restore work goes to IUserBackupRestoreService, and the current user's connections are
 * closed while its own files are touched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Briteza.Tts;
using Snap.Core.Storage;


namespace Snap.Core.Services.Impl
{
    public partial class LocalUserService : IUserService, INotifyPropertyChanged
    {
        /// <summary>
        /// Version parses each part as an integer, so V1_10 compares greater than V1_9 (10 &gt; 9)
        /// rather than sorting as text. V1_0 is the floor assumed for unreadable or older
        /// databases.
        /// </summary>
        private static readonly Version V1_0 = new Version("1.0");
        private static readonly Version V1_1 = new Version("1.1");
        private static readonly Version V1_2 = new Version("1.2");
        private static readonly Version V1_3 = new Version("1.3");
        private static readonly Version V1_4 = new Version("1.4");
        private static readonly Version V1_5 = new Version("1.5");
        private static readonly Version V1_6 = new Version("1.6");
        private static readonly Version V1_7 = new Version("1.7");
        private static readonly Version V1_8 = new Version("1.8");
        private static readonly Version V1_9 = new Version("1.9");
        private static readonly Version V1_10 = new Version("1.10");
        private static readonly Version V1_11 = new Version("1.11");
        private static readonly Version V1_12 = new Version("1.12");
        private static readonly Version V1_13 = new Version("1.13");
        private static readonly Version V1_14 = new Version("1.14");
        private static readonly Version V1_15 = new Version("1.15");
        private static readonly Version V1_16 = new Version("1.16");
        private static readonly Version V1_17 = new Version("1.17");
        private static readonly Version V1_18 = new Version("1.18");
        private static readonly Version V1_19 = new Version("1.19");
        private static readonly Version V1_20 = new Version("1.20");
        private static readonly Version V1_21 = new Version("1.21");
        private static readonly Version V1_22 = new Version("1.22");
        private static readonly Version V1_23 = new Version("1.23");
        private static readonly Version V1_24 = new Version("1.24");
        private static readonly Version V1_25 = new Version("1.25");
        private static readonly Version V1_26 = new Version("1.26");
        private static readonly Version V1_27 = new Version("1.27");
        private static readonly Version V1_28 = new Version("1.28");
        private static readonly Version V1_29 = new Version("1.29");
        private static readonly Version V1_30 = new Version("1.30");
        /// <summary>
        /// The newest version comes from SnapVersions, the same target that MigrateUserDBToLatest
        /// compares against.
        /// </summary>
        private static readonly Version V1_31 = SnapVersions.UserVersion;

        /// <summary>
        /// Order matters. Migration starts at the entry whose InputVersion equals the stored
        /// version and then runs every later entry in list order, so each migrator must sit
        /// directly after the one that produces its input version.
        /// </summary>
        private static readonly List<IDBMigrator> OrderedMigrators = new List<IDBMigrator>
        {
            new LocalUserDBMigrator_1_1(),
            new LocalUserDBMigrator_1_2(),
            new LocalUserDBMigrator_1_3(),
            new LocalUserDBMigrator_1_4(),
            new LocalUserDBMigrator_1_5(),
            new LocalUserDBMigrator_1_6(),
            new LocalUserDBMigrator_1_7(),
            new LocalUserDBMigrator_1_8(),
            new LocalUserDBMigrator_1_9(),
            new LocalUserDBMigrator_1_10(),
            new LocalUserDBMigrator_1_11(),
            new LocalUserDBMigrator_1_12(),
            new LocalUserDBMigrator_1_13(),
            new LocalUserDBMigrator_1_14(),
            new LocalUserDBMigrator_1_15(),
            new LocalUserDBMigrator_1_16(),
            new LocalUserDBMigrator_1_17(),
            new LocalUserDBMigrator_1_18(),
            new LocalUserDBMigrator_1_19(),
            new LocalUserDBMigrator_1_20(),
            new LocalUserDBMigrator_1_21(),
            new LocalUserDBMigrator_1_22(),
            new LocalUserDBMigrator_1_23(),
            new LocalUserDBMigrator_1_24(),
            new LocalUserDBMigrator_1_25(),
            new LocalUserDBMigrator_1_26(),
            new LocalUserDBMigrator_1_27(),
            new LocalUserDBMigrator_1_28(),
            new LocalUserDBMigrator_1_29(),
            new LocalUserDBMigrator_1_30(),
            new LocalUserDBMigrator_1_31()
        };

        /// <summary>
        /// GetPageSets recognises page set files only by this extension, using an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public static readonly string PageSetFileExtension = ".sps";
        public static readonly string PageBundleFileExtension = ".spb";
        public static readonly string SettingsFileExtension = ".ssf";
        /// <summary>
        /// Each user folder's SQLite settings database has this fixed name. CreateUser and
        /// RenameUser locate it by joining it to the user folder path.
        /// </summary>
        public static readonly string SettingsFileName = "Settings" + SettingsFileExtension;
        public static readonly string MyTbdReceiptFileName = "QuadaDor" + ".data";
        public static readonly string PowerUserFileExtension = ".power";
        public static readonly string UserBackupExtension = ".sub";

        /// <summary>
        /// Joined to IAppPaths.UserDataDir in the constructor. Every immediate subfolder is offered
        /// to LocalUserDescriptor.Factory as a candidate user.
        /// </summary>
        public static readonly string UsersFolder = "Users";
        public static readonly string PageSetsFolder = "PageSets";
        public static readonly string SyncRestorePointsFolder = "SyncRestorePoints";
        public static readonly string AutoBackupFolder = "AutoBackup";

        /// <summary>
        /// Passed as the length limit to NameValidator.ValidateNameCommon by the user and page set
        /// name validators.
        /// </summary>
        public static readonly int MaxUserNameLength = 100;
        public static readonly int MaxPageSetNameLength = 100;

        /// <summary>
        /// Brings a settings database up to SnapVersions.UserVersion in place. It is static, so it
        /// can run on a temporary connection owner for a restored backup before any LocalUser
        /// exists.
        /// </summary>
        private static void MigrateUserDBToLatest(IConnectionOwner<SQLite.Net.SQLiteConnection> connectionOwner)
        {
            ILogger logger = CoreIoc.Provider.Resolve<ILogger<LocalUserService>>();

            Version currentVersion = null;
            try
            {
                // A missing table or column throws and is caught below. A null or malformed value
                // makes TryParse return false and leaves currentVersion null.
                string version = connectionOwner.Execute(db => db.ExecuteScalar<string>("SELECT Version from UserSettings"));
                if (!Version.TryParse(version, out currentVersion))
                {
                    logger.LogWarning("Failed to retrieve version from user settings. Assuming this is a pre-1.0 database");
                }
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "Failed to retrieve version from user settings. Assuming this is a pre-1.0 database");
            }

            //If we could not determine the current version due to error or a pre-1.0 database we'll just assume version 1.0
            if (currentVersion == null || currentVersion < V1_0)
            {
                // Both failure paths, and any stored version below 1.0, fall back to 1.0, so
                // migration starts from the migrator whose input is 1.0.
                currentVersion = V1_0;
            }
            // A positive result means the app knows a newer version than the database. Zero or
            // negative returns without touching the database.
            int comparison = SnapVersions.UserVersion.CompareTo(currentVersion);
            if (comparison == 0)
            {
                //User is up to date
                return;
            }
            // A database written by a newer app is left unchanged rather than migrated downward.
            if (comparison < 0)
            {
                //The current version is higher than the one we know
                return;
            }

            // The match must be exact. A stored version between known steps, such as 1.5.1,
            // differs from 1.5 in its build part, matches no migrator and causes the exception
            // below.
            int migratorIndex = OrderedMigrators.FindIndex(migrator => migrator.InputVersion.Equals(currentVersion));
            if (migratorIndex < 0)
            {
                throw new ArgumentException("No migrator is available for the user version");
            }

            // Worked example: if the stored version equals the InputVersion of the third entry, i
            // starts at 2 and runs through the last entry. Each step's output version becomes the
            // next step's input.
            for (int i = migratorIndex; i < OrderedMigrators.Count; i++)
            {
                IDBMigrator migrator = OrderedMigrators[i];
                migrator.Migrate(connectionOwner);
                currentVersion = migrator.OutputVersion;
                // The version is written after every step. If a later migrator throws, the
                // database records the last completed step, and the next call looks up the
                // migrator for that version and continues from there.
                connectionOwner.Execute(db => db.Execute("UPDATE UserSettings SET Version = ?", currentVersion.ToString()));
            }
        }

        private readonly ILogger _logger;
        private readonly IFileStore _fs;
        private readonly IUserBackupRestoreService _backupRestoreService;
        /// <summary>
        /// Used to move changes to _users onto the main thread.
        /// </summary>
        private readonly IMainThreadDispatcher _dispatcher;

        /// <summary>
        /// Backing list for Users. Only this class changes it; callers see it through the read-only
        /// wrapper.
        /// </summary>
        private readonly ObservableCollection<IUserDescriptor> _users;
        private readonly string _usersPath;
        /// <summary>
        /// Held as the concrete type so BackupUser and InstallUserOrOverwrite can call
        /// TemporarilyCloseConnections. It is replaced only through the CurrentUser setter.
        /// </summary>
        private LocalUser _currentUser;

        /// <summary>
        /// Discovery happens only here. Folders that appear on disk later are listed only if this
        /// service creates or installs them.
        /// </summary>
        public LocalUserService(ILogger<LocalUserService> logger, IFileStore fs, IAppPaths appPaths, IUserBackupRestoreService backupRestoreService, IMainThreadDispatcher dispatcher)
        {
            _logger = logger;
            _fs = fs;
            _backupRestoreService = backupRestoreService;
            _dispatcher = dispatcher;

            _users = new ObservableCollection<IUserDescriptor>();
            Users = new ReadOnlyObservableCollection<IUserDescriptor>(_users);

            _usersPath = Path.Combine(appPaths.UserDataDir, UsersFolder);
            // The Users folder is created before it is enumerated, so a first run gets an empty
            // list instead of a failure.
            _fs.EnsureFolderExists(_usersPath);

            foreach (string userFolder in _fs.GetFoldersIn(_usersPath))
            {
                // Folders for which Factory returns null are skipped, so one unusable folder does
                // not stop discovery of the rest.
                LocalUserDescriptor descriptor = LocalUserDescriptor.Factory(userFolder);
                if (descriptor == null)
                {
                    continue;
                }
                _users.Add(descriptor);
            }
        }

        public IUser CurrentUser
        {
            get { return _currentUser; }
            // Setting the user that is already current does nothing. For a LocalUser the field is
            // replaced before the old user is disposed, so the disposed user is never current.
            // PropertyChanged is raised with the name CurrentUser through CallerMemberName.
            private set
            {
                if (Equals(CurrentUser, value)) return;
                var oldCurrentUser = _currentUser;
                if (value is LocalUser localUser)
                {
                    _currentUser = localUser;
                    oldCurrentUser?.Dispose();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only view over _users that passes on the underlying list's collection change
        /// events.
        /// </summary>
        public ReadOnlyObservableCollection<IUserDescriptor> Users { get; }

        /// <summary>
        /// Returns false for a null descriptor or when the user cannot be opened. When the
        /// descriptor already matches the current user it returns true without reloading, so the
        /// given mode is not applied.
        /// </summary>
        public bool SetCurrentUser(IUserDescriptor descriptor, PageSetMode mode, bool logoutIfDifferentUser)
        {
            if (descriptor == null)
            {
                return false;
            }
            if (CurrentUser != null && CurrentUser.Descriptor.Equals(descriptor))
            {
                return true;
            }
            // The password check runs before the reload, while CurrentUser still refers to the
            // user being left, because ClearUserPasswordIfNecessary compares against that user's
            // address.
            if (logoutIfDifferentUser)
            {
                //Clear MyTbdPassword in order "logout" user.
                ClearUserPasswordIfNecessary(descriptor);
            }
            return ReloadCurrentUser(descriptor, mode);
        }

        public IUserDescriptor CreateUser(NewUserOptions options)
        {
            //Create the folders
            Guid guid = Guid.NewGuid();
            // The folder is named by a fresh Guid, and the same Guid is passed to the new
            // descriptor.
            string userRoot = Path.Combine(_usersPath, guid.ToString());
            if (_fs.FolderExists(userRoot))
            {
                //Should never happen
                return null;
            }

            _fs.EnsureFolderExists(userRoot);

            // The folder is checked again after creation, so a file system that silently fails to
            // create it yields null instead of a settings file written to a missing path.
            if (!_fs.FolderExists(userRoot))
            {
                return null;
            }

            string settingsFilePath = Path.Combine(userRoot, SettingsFileName);

            UserSettings settings = null;

            // The connection owner is disposed at the end of this block, so the settings database
            // is closed before any page set file is copied or moved.
            using (ConcreteConnectionOwner<SQLite.Net.SQLiteConnection> owner = new ConcreteConnectionOwner<SQLite.Net.SQLiteConnection>(() =>
            {
                return new SQLite.Net.SQLiteConnection(
                    CoreIoc.Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(),
                    settingsFilePath,
                    true);
            }))
            {
                owner.Execute(db => db.CreateTable<UserSettings>());
                // A shallow copy is saved, so the connection owner is attached to the copy and not
                // to the caller's Settings instance.
                settings = options.Settings != null ? options.Settings.ShallowCopy() : UserSettings.Factory();
                settings.__InternalSetConnectionOwner(owner);
                settings.Save();

                // The default voice row has no Language. Both voice paths call CreateTable<Voice>,
                // so either one can run alone or together with the other.
                if (options.Voice != null)
                {
                    owner.Execute(db => db.CreateTable<Voice>());
                    var voice = new Voice { Info = options.Voice };
                    voice.__InternalSetConnectionOwner(owner);
                    voice.Save();
                }

                if (options.LanguageSpecificVoices != null)
                {
                    owner.Execute(db => db.CreateTable<Voice>());
                    foreach (Tuple<string, TtsVoiceInfo> langVoicePair in options.LanguageSpecificVoices)
                    {
                        var voice = new Voice { Language = langVoicePair.Item1, Info = langVoicePair.Item2 };
                        voice.__InternalSetConnectionOwner(owner);
                        voice.Save();
                    }
                }
            }

            if (!string.IsNullOrEmpty(options.PageSet?.FilePath))
            {
                // A non-synced page set is copied, not moved, so the source file stays in place.
                // The copy is prepared in the temp directory and only then moved into the user
                // folder under a new Guid name.
                if (!options.IsSyncedPageSet)
                {
                    IAppPaths appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
                    Guid tempGuid = Guid.NewGuid();
                    string tempPath = Path.Combine(appPaths.TempDir, tempGuid + PageSetFileExtension);
                    if (_fs.TryCopy(options.PageSet.FilePath, tempPath))
                    {
                        // The last argument is true for any active navigation type other than
                        // Swipe.
                        var copyInfo = new LocalPageSetDescriptor.PageSetCopyInfo(tempGuid, null, null, options.GridDimension, AccessMethodHelper.GetActiveNavigationType(options.Settings) != NavigationType.Swipe);
                        var setupInfo = new LocalPageSetDescriptor.PageSetSetupInfo(options.Settings.AccessMethodType, AutoDiversity.GetSymbolColorsForPageSet(options.PageSet));
                        bool bundledPageSet = CoreIoc.Provider.Resolve<IBundledPageSetService>().IsBundledPageSet(options.PageSet);
                        // Setup info with the access method and symbol colours is passed only for
                        // a bundled page set. For any other page set null is passed.
                        LocalPageSetDescriptor.InitializePageSetCopy(tempPath, null, copyInfo, bundledPageSet ? setupInfo : (LocalPageSetDescriptor.PageSetSetupInfo?)null);

                        // The destination keeps the temp Guid as its file name, so the stored name
                        // differs from the source file's name.
                        string moveDest = Path.Combine(userRoot, tempGuid + PageSetFileExtension);
                        _fs.TryMove(tempPath, moveDest);
                    }
                }
                else
                {
                    //Assume the PageSet is a synced page set that already exists on disk
                    string pageSetDest = Path.Combine(userRoot ,options.PageSet.UniqueId + PageSetFileExtension);
                    // A synced page set is moved, so the file leaves its source location and is
                    // renamed to the page set's UniqueId.
                    _fs.TryMove(options.PageSet.FilePath, pageSetDest);
                }
            }

            // The display name comes from the saved settings: options.Settings when given,
            // otherwise the factory defaults.
            var descriptor = new LocalUserDescriptor(userRoot, guid, settings.Name);
            // The list change is queued to the main thread, so the caller may get the descriptor
            // before it appears in Users.
            _dispatcher.RequestMainThreadAction(() => { _users.Add(descriptor); });
            return descriptor;
        }

        /// <summary>
        /// The name comparison is exact under the current culture, so changing only the letter case
        /// still renames.
        /// </summary>
        public void RenameUser(IUserDescriptor descriptor, string newName)
        {
            if (string.Equals(descriptor.FriendlyName, newName, StringComparison.CurrentCulture))
            {
                return;
            }
            IUserDescriptor newDescriptor;
            // For the current user, the open LocalUser renames itself and its descriptor then
            // carries the new name, so no second connection to its settings file is opened here.
            if (CurrentUser != null && CurrentUser.Descriptor.Equals(descriptor))
            {
                ((LocalUser)CurrentUser).__InternalSetName(newName);
                newDescriptor = CurrentUser.Descriptor;
            }
            else
            {
                string settingFile = Path.Combine(descriptor.UserFolderPath, SettingsFileName);
                if (!_fs.Exists(settingFile))
                {
                    return;
                }
                try
                {
                    // The file is opened with ReadWrite and without Create, so a settings file
                    // that disappears between the check and this open throws and the rename is
                    // dropped.
                    using (var connection = new SQLite.Net.SQLiteConnection(CoreIoc.Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(), settingFile, SQLite.Net.Interop.SQLiteOpenFlags.ReadWrite))
                    {
                        const string rename = "UPDATE UserSettings SET Name = ?";
                        connection.Query<UserSettings>(rename, newName);
                    }
                }
                catch (Exception)
                {
                    // Any failure leaves both the file and Users unchanged, and nothing is
                    // reported to the caller.
                    return;
                }
                // A fresh descriptor is read back from the folder so it carries the new
                // FriendlyName.
                newDescriptor = LocalUserDescriptor.Factory(descriptor.UserFolderPath);
            }

            // Replacing the entry in place keeps the user's position and raises a Replace change.
            // The descriptor must already be in Users: otherwise IndexOf returns -1 and the
            // indexer throws.
            _users[_users.IndexOf(descriptor)] = newDescriptor;
        }

        public bool DeleteUser(IUserDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return false;
            }

            if (CurrentUser != null && CurrentUser.Descriptor.Equals(descriptor))
            {
                //Can not delete current user
                return false;
            }

            // The list entry is removed first and the folder is deleted only for a descriptor that
            // was listed, so an unknown descriptor deletes no files.
            if (!_users.Remove(descriptor))
            {
                return false;
            }

            _fs.DeleteFolder(descriptor.UserFolderPath, true);
            return true;
        }

        public NameValidationResult ValidateNewUserName(string name)
        {
            NameValidationResult nameValidationResult = NameValidator.ValidateNameCommon(name, MaxUserNameLength, false);
            if (nameValidationResult != NameValidationResult.Success)
            {
                return nameValidationResult;
            }

            // Duplicates are matched ignoring case under the current culture, so "Home" is
            // rejected when "home" already exists.
            if (_users.Any(user => string.Equals(user.FriendlyName, name, StringComparison.CurrentCultureIgnoreCase)))
            {
                return NameValidationResult.AlreadyExists;
            }

            return NameValidationResult.Success;
        }

        public NameValidationResult ValidateNewPageSetName(string name, IUserDescriptor descriptor = null)
        {
            NameValidationResult nameValidationResult = NameValidator.ValidateNameCommon(name, MaxPageSetNameLength, false);
            if (nameValidationResult != NameValidationResult.Success)
            {
                return nameValidationResult;
            }
            // With no descriptor given, the current user's page sets are checked. With neither a
            // descriptor nor a current user, any name that passes the common checks is accepted.
            if (descriptor == null && CurrentUser != null)
            {
                descriptor = CurrentUser.Descriptor;
            }
            if (descriptor == null)
            {
                return NameValidationResult.Success;
            }
            // ToList enumerates the lazily read folder once, so the count and the duplicate check
            // below do not scan the folder twice.
            List<IPageSetDescriptor> pageSets = GetPageSets(descriptor).ToList();
            if (pageSets.Count == 0)
            {
                return NameValidationResult.Success;
            }
            if (pageSets.Any(pageSet => string.Equals(pageSet.FriendlyName, name, StringComparison.CurrentCultureIgnoreCase)))
            {
                return NameValidationResult.AlreadyExists;
            }

            return NameValidationResult.Success;
        }

        /// <summary>
        /// Results are produced lazily from the user's folder each time they are enumerated.
        /// </summary>
        public IEnumerable<IPageSetDescriptor> GetPageSets(IUserDescriptor userDescriptor)
        {
            return GetPageSets(userDescriptor.UserFolderPath);
        }

        public void BackupUser(IUserDescriptor userDescriptor, Func<Stream> writeStreamProvider, CancellationToken cancellationToken, IOperationProgressCallback progressCallback)
        {
            // Starts as the caller's callback and is replaced below only when the backup is of the
            // current user.
            IOperationProgressCallback progressExceptionAdapter = progressCallback;

            IDisposable connectionLock = null;
            if (_currentUser != null && userDescriptor.Equals(_currentUser.Descriptor))
            {
                // The current user's connections stay closed until the wrapped completion handler
                // disposes the lock. The lock therefore lasts until the backup service reports
                // completion, whether success or failure, not until this method returns.
                connectionLock = _currentUser.TemporarilyCloseConnections();
                void CompletionHandlerWithDispose(bool success, Exception exception)
                {
                    progressCallback.OnOperationCompleted(success, exception);
                    connectionLock.Dispose();
                }
                // Progress frequency and progress events pass straight through; only completion is
                // wrapped.
                progressExceptionAdapter = new ConcreteProgressOperationCallback(progressCallback.ProgressFrequencyRatio, progressCallback.OnProgressChanged, CompletionHandlerWithDispose);
            }

            _backupRestoreService.BackupUser(userDescriptor, writeStreamProvider, progressExceptionAdapter, cancellationToken);
        }

        public void PrecheckUserRestore(Func<Stream> backupArchiveStreamProvider, QuadaDorLoginToken quadaDorLoginToken, IOperationProgressCallback<IUserRestoreState> progressCallback, CancellationToken cancellationToken = default)
        {
            // The current user list and ValidateNewUserName are handed over so the backup service
            // can compare the backup against existing users and check a name.
            _backupRestoreService.PrecheckUserRestore(backupArchiveStreamProvider, quadaDorLoginToken, _users, ValidateNewUserName, progressCallback, cancellationToken);
        }

        /// <summary>
        /// Works in two phases: file work on a thread pool thread, then installation on the main
        /// thread. Returns null when preparation fails, when it throws (the error is logged), or
        /// when cancellation is requested before installation.
        /// </summary>
        public async Task<IUserDescriptor> InstallUserAsync(IUserRestoreState precheckedState, CancellationToken cancellationToken = default)
        {
            bool preparedRestore = await Task.Run(() =>
            {
                try
                {
                    // The restored settings database is migrated to the current schema, and its
                    // connection is disposed, before the backup service prepares the restore.
                    using (var tempSettingsConnectionOwner = new LocalUserSettingsConnectionOwner(UserBackupRestoreService.GetSettingsFile(precheckedState, _fs)))
                    {
                        MigrateUserDBToLatest(tempSettingsConnectionOwner);
                    }
                    return _backupRestoreService.PrepareForRestore(precheckedState, _users, cancellationToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Preparing user backup for restore failed");
                    return false;
                }
            }, cancellationToken);

            // Cancellation is checked again here because Task.Run honours the token only if it is
            // cancelled before the delegate starts.
            if (!preparedRestore || cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            IUserDescriptor descriptor = null;
            // descriptor is assigned inside the main-thread action and read after that action has
            // been awaited.
            await _dispatcher.RequestMainThreadActionAsync(() => { descriptor = InstallUserOrOverwrite(precheckedState); });
            return descriptor;
        }

        /// <summary>
        /// The default mode, Use, applies when this is called after a restore.
        /// </summary>
        private bool ReloadCurrentUser(IUserDescriptor descriptor, PageSetMode mode = PageSetMode.Use)
        {
            IUser user = OpenUser(descriptor);
            if (user == null)
            {
                return false;
            }

            // Picks the page set whose UniqueId matches the saved PageSetGuid, or else the first
            // one listed. A user with no page sets becomes current with none selected.
            IPageSetDescriptor psDescriptor = user.PageSets.FirstOrDefault(pageSetDescriptor => pageSetDescriptor.UniqueId == user.Settings.PageSetGuid) ??
                                              user.PageSets.FirstOrDefault();

            if (psDescriptor != null)
            {
                user.SetCurrentPageSet(psDescriptor, mode);
            }

            // Assigning through the setter disposes the previously current user and raises
            // PropertyChanged.
            CurrentUser = user;

            return true;
        }

        private IUser OpenUser(IUserDescriptor descriptor)
        {
            // Only a LocalUserDescriptor can be opened. Any other implementation yields null, and
            // SetCurrentUser then returns false.
            if (descriptor is LocalUserDescriptor localUserDescriptor)
            {
                return new LocalUser(localUserDescriptor, _fs, _usersPath);
            }
            return null;
        }

        private IEnumerable<IPageSetDescriptor> GetPageSets(string userPath)
        {
            foreach (string psFile in _fs.GetFilesIn(userPath))
            {
                // string.Equals without a comparison argument is ordinal, so a file ending in .SPS
                // is not listed.
                if (!string.Equals(Path.GetExtension(psFile), PageSetFileExtension))
                {
                    continue;
                }

                yield return new LocalPageSetDescriptor(psFile);
            }
        }

        /// <summary>
        /// Runs on the main thread from InstallUserAsync because it changes _users.
        /// </summary>
        private IUserDescriptor InstallUserOrOverwrite(IUserRestoreState precheckedState)
        {
            Guid userGuid = precheckedState.UserGuid;
            IUserDescriptor existingUser = _users.FirstOrDefault(u => u.UniqueId == userGuid);
            if (existingUser != null && !precheckedState.OverwriteUser)
            {
                // should never happen
                _logger.LogError("Tried to restore a user with the same Id as an existing user, but overwrite was set to false. This should have been resolved by the BackupRestoreService.");
                return null;
            }

            // A pause is needed only when the user being overwritten is the open current user,
            // because that user's folder is deleted and replaced below.
            bool needPageSetMovePause = existingUser != null && _currentUser != null && existingUser.Equals(_currentUser.Descriptor);
            try
            {
                // A using declaration accepts null, so no pause is taken otherwise. The pause is
                // disposed when the try block exits, after the reload below.
                using var pause = needPageSetMovePause ? _currentUser.TemporarilyCloseConnections() : null;
                if (existingUser != null)
                {
                    // The old folder is deleted before the restored contents are moved into the
                    // same Guid-named path, so old and restored files never mix.
                    _fs.DeleteFolder(existingUser.UserFolderPath, true);
                    _users.Remove(existingUser);
                }

                // The restored user is expected in a subfolder of TempRestoreFolder named by the
                // user's Guid.
                string newUserFilePath = Path.Combine(precheckedState.TempRestoreFolder, userGuid.ToString());
                IUserDescriptor userDescriptor = InstallNewUser(newUserFilePath, userGuid);
                if (needPageSetMovePause)
                {
                    ReloadCurrentUser(userDescriptor); // the old page set file was deleted and so our current user will not be in a valid state.
                }

                return userDescriptor;
            }
            catch (Exception e)
            {
                // Errors from deleting, moving or reloading are logged and reach InstallUserAsync
                // as a null descriptor.
                _logger.LogError(e, "Failed to install user");
                return null;
            }
        }

        private IUserDescriptor InstallNewUser(string userFolderPath, Guid userId)
        {
            // The target folder is named by the user's Guid, the same layout CreateUser uses.
            string newUserFolderTargetPath = Path.Combine(_usersPath, userId.ToString());
            _fs.MoveFolderContentsRecursively(userFolderPath, newUserFolderTargetPath);

            // If the factory returns null, the moved files stay on disk but are not listed, and
            // null is returned.
            LocalUserDescriptor newUserDescriptor = LocalUserDescriptor.Factory(newUserFolderTargetPath);
            if (newUserDescriptor != null)
            {
                _users.Add(newUserDescriptor);
            }

            return newUserDescriptor;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, as in the CurrentUser setter.
        /// </summary>
        [PropertyChanged.SuppressPropertyChangedWarnings]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Subclasses may override this to observe every notification. The handler is read once
        /// through ?. before it is invoked.
        /// </summary>
        [PropertyChanged.SuppressPropertyChangedWarnings]
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }


        /// <summary>
        /// Acts only when a user is currently open. If the target user's stored address is
        /// non-empty and differs, ignoring case, from the current user's MyTbdEmailAddress, the
        /// target's stored password is cleared. The password is kept when the addresses match, when
        /// the target's address is empty, or when no user is current.
        /// </summary>
        private void ClearUserPasswordIfNecessary(IUserDescriptor descriptor)
        {
            if (CurrentUser != null)
            {
                string currentMyTbdEmailAddress = CurrentUser.Settings.MyTbdEmailAddress;
                string newUserEmailAddress = descriptor.TryGetQuadaDorEmailAddress();
                if (!string.IsNullOrEmpty(newUserEmailAddress) && !string.Equals(currentMyTbdEmailAddress, newUserEmailAddress, StringComparison.OrdinalIgnoreCase))
                {
                    //The current user has a default myTbd (the user has logged in before). Trying to switch to a different myTbd user therefore forces a "logout"
                    descriptor.ClearQuadaDorPassword();
                }
            }
        }
    }


}
