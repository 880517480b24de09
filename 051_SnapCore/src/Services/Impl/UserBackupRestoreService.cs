/*
 * Backs up a user folder into a zip stream and restores a user from such an archive in two phases.
 * BackupUser zips the user folder through a chain of file-processing delegates. These delegates
 * leave out certain files and folders, and they substitute a scrubbed copy of the settings
 * database. PrecheckUserRestore extracts an archive into a fresh temp folder, and its completion
 * callback hands the caller a UserRestoreState that records validity and conflicts. The caller
 * resolves conflicts on that state and then calls PrepareForRestore, which edits the extracted
 * settings, deletes a receipt file and, when needed, moves the user to a new GUID folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Ioc;
using SQLite.Net;
using SQLite.Net.Interop;
using Briteza.DataStructures;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Keeps no per-operation fields; everything a restore needs between the precheck and the
    /// prepare step travels in the UserRestoreState handed to the caller.
    /// </summary>
    public class UserBackupRestoreService : IUserBackupRestoreService
    {
        private readonly ILogger _logger;
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;
        /// <summary>
        /// Used to open the extracted settings database for writing in
        /// UpdatePropertiesBeforeRestore.
        /// </summary>
        private readonly ISQLitePlatform _sqlitePlatform;
        private readonly IZipFileService _zipFileService;

        public UserBackupRestoreService(
            ILogger<UserBackupRestoreService> logger,
            IZipFileService zipFileService,
            IFileStore fileStore,
            IAppPaths appPaths,
            ISQLitePlatform sqlitePlatform)
        {
            _logger = logger;
            _zipFileService = zipFileService;
            _fileStore = fileStore;
            _appPaths = appPaths;
            _sqlitePlatform = sqlitePlatform;
        }

        /// <summary>
        /// Writes the archive to whatever stream writeStreamProvider returns; progress reporting
        /// and cancellation are forwarded to the zip service unchanged.
        /// </summary>
        public void BackupUser([NotNull] IUserDescriptor userDescriptor,
            [NotNull] Func<Stream> writeStreamProvider,
            [CanBeNull] IOperationProgressCallback progressCallback,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The composite delegate decides, entry by entry, what goes into the archive, and it
            // supplies the stream for the settings file. That stream is read from a scrubbed
            // temporary copy rather than from the live database.
            _zipFileService.CreateZipfileFromFolder(userDescriptor.UserFolderPath,
                writeStreamProvider,
                cancellationToken,
                progressCallback,
                true,
                new UserBackupFileProcessingDelegate(_fileStore, _appPaths, userDescriptor));
        }

        /// <summary>
        /// Returns nothing directly; every outcome reaches the caller through
        /// progressCallback.OnOperationCompleted with a UserRestoreState whose Dispose deletes the
        /// temp extraction folder.
        /// </summary>
        public void PrecheckUserRestore(
            [NotNull] Func<Stream> backupArchiveStreamProvider,
            QuadaDorLoginToken quadaDorLoginToken,
            [NotNull] IReadOnlyList<IUserDescriptor> existingUsers,
            [NotNull] Func<string, NameValidationResult> nameValidator,
            [NotNull] IOperationProgressCallback<IUserRestoreState> progressCallback,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // extract
            var tempExtractionPath = Path.Combine(_appPaths.TempDir, Guid.NewGuid().ToString());

            // Wraps the caller's validator so a name clash is forgiven when the clash is with the
            // very user being overwritten. Example: the archive holds user G named "Sam",
            // OverwriteUser is set, and existing user G is named "sam". The validator returns
            // AlreadyExists, but the GUID match plus the case-insensitive name match turn the
            // result into Success. Any other result passes through unchanged.
            NameValidationResult RestoreNameValidator(string newUserName, IUserRestoreState restoreState)
            {
                var nameValidationResult = nameValidator(newUserName);
                if (nameValidationResult == NameValidationResult.AlreadyExists && restoreState.OverwriteUser)
                {
                    // when we are */replacing/* a user, we can expect the destination user's name to already exist
                    // so we should first check if this conflict is ARISING BECAUSE we are replacing an existing user
                    // in which case there is no issue
                    var conflictingUser =
                        existingUsers.FirstOrDefault(u => u.UniqueId == restoreState.UserGuid);
                    if (conflictingUser != null &&
                        string.Equals(conflictingUser.FriendlyName, newUserName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        nameValidationResult = NameValidationResult.Success;
                    }
                }

                return nameValidationResult;
            }

            // The archive stream is disposed when this using block ends, after
            // ExtractZipFileStream returns.
            using (var archiveStream = backupArchiveStreamProvider())
            {
                // yes this might be a bit circular but the benefit is using the same interface as our existing zip utilities
                var trackZipFileExtraction = new ConcreteProgressOperationCallback(
                    1f,
                    null,
                    (wasCancelled, error) =>
                    {
                        // A cancelled or failed extraction still reports a UserRestoreState, so
                        // the partially extracted folder has an owner that can delete it. A
                        // cancellation with no error keeps validity OK.
                        if (wasCancelled || error != null)
                        {
                            var validity = UserRestoreValidity.OK;
                            if (error != null)
                            {
                                // Out-of-disk-space is recognised on the exception itself or on
                                // its immediate inner exception; any other error classifies the
                                // archive as CorruptFile.
                                if (error.IsOutOfDiskSpaceException() ||
                                    (error.InnerException != null && error.InnerException.IsOutOfDiskSpaceException()))
                                    validity = UserRestoreValidity.NotEnoughSpace;
                                else
                                    validity = UserRestoreValidity.CorruptFile;
                            }

                            progressCallback.OnOperationCompleted(wasCancelled, error, new UserRestoreState(_logger, tempExtractionPath, validity, quadaDorLoginToken, RestoreNameValidator, _fileStore));
                        }
                        else
                        {
                            try
                            {
                                // Validation runs only after a clean extraction. A cancellation
                                // during it is reported through IsCancellationRequested, together
                                // with the state as far as it got.
                                var state =
                                    ValidateExtractedUserArchive(tempExtractionPath,
                                        quadaDorLoginToken,
                                        existingUsers,
                                        RestoreNameValidator,
                                        cancellationToken);
                                progressCallback.OnOperationCompleted(
                                    cancellationToken.IsCancellationRequested,
                                    null,
                                    state);
                            }
                            catch (Exception ex)
                            {
                                // Any exception from validation becomes a non-cancelled failure
                                // with a CorruptFile state, so the caller is still called back on
                                // this path.
                                _logger.LogError(ex, "Unexpected error while validating user archive");
                                progressCallback.OnOperationCompleted(false, ex, new UserRestoreState(_logger, tempExtractionPath, UserRestoreValidity.CorruptFile, quadaDorLoginToken, RestoreNameValidator, _fileStore));
                            }
                        }
                    });
                // The completion lambda above is handed to the extraction, so the caller learns
                // every result of this method through progressCallback rather than through a
                // return value.
                _zipFileService.ExtractZipFileStream(archiveStream, tempExtractionPath, cancellationToken, trackZipFileExtraction);
            }
        }

        /// <summary>
        /// Applies the caller's resolved choices to the extracted files. It returns false without
        /// touching anything when there is no state, the state is not OK, or any conflict is still
        /// unresolved. The steps run in a fixed order: rewrite the settings, delete the receipt,
        /// then move the user to a new GUID if needed. A cancellation between steps returns false
        /// with the earlier steps already applied.
        /// </summary>
        public bool PrepareForRestore(
            [CanBeNull] IUserRestoreState precheckedState,
            IEnumerable<IUserDescriptor> existingUsers,
            CancellationToken cancellationToken)
        {
            if (precheckedState == null || precheckedState.ValidityResult != UserRestoreValidity.OK ||
                precheckedState.UnresolvedConflicts.Any())
            {
                return false;
            }

            try
            {
                // This step must run before CreateCopyOfUser, because it finds the settings file
                // through the current UserGuid folder, which the copy step renames.
                UpdatePropertiesBeforeRestore(precheckedState);

                if (cancellationToken.IsCancellationRequested)
                    return false;

                ClearQuadaDorReceipt(precheckedState);

                if (cancellationToken.IsCancellationRequested)
                    return false;

                // we're restoring a user over an existing one
                if (existingUsers.Any(u => u.UniqueId == precheckedState.UserGuid) &&
                    !precheckedState.OverwriteUser)
                {
                    // Runs only when the GUID matches an existing user and the choice was not to
                    // overwrite; the extracted user then gets a fresh GUID so both users can exist
                    // side by side. The returned path is discarded here; the new location is
                    // visible through the state's updated UserGuid.
                    CreateCopyOfUser(precheckedState);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged and reported as false rather than
                // rethrown.
                _logger.LogError(ex, "Failed to prep user for restore");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the settings database inside an extracted restore; returns null when the user's
        /// GUID folder holds no file with exactly the settings name.
        /// </summary>
        public static string GetSettingsFile(IUserRestoreState restoreState, IFileStore fileStore) =>
            GetSettingsFile(GetRootUserFolder(restoreState), fileStore);

        /// <summary>
        /// Result of a precheck: its validity, the user found in the archive, that user's
        /// conflicts, and the choices made to resolve them. Disposing it deletes the whole temp
        /// extraction folder.
        /// </summary>
        private class UserRestoreState : IUserRestoreState, IDisposable
        {
            private readonly List<UserRestoreConflict> _conflicts;

            private readonly IFileStore _fileStore;
            private readonly ILogger _logger;

            /// <summary>
            /// Receives this state as its second argument, so RestoreNameValidator can consult
            /// OverwriteUser and UserGuid.
            /// </summary>
            private readonly Func<string, IUserRestoreState, NameValidationResult> _nameValidator;

            public UserRestoreState(
                ILogger logger,
                string tempRestoreFolder,
                UserRestoreValidity precheckResult,
                QuadaDorLoginToken loginToken,
                Func<string, IUserRestoreState, NameValidationResult> nameValidator,
                IFileStore fileStore)
            {
                ValidityResult = precheckResult;
                _logger = logger;
                TempRestoreFolder = tempRestoreFolder;
                QuadaDorLoginToken = loginToken;
                _nameValidator = nameValidator;
                _fileStore = fileStore;
                _conflicts = new List<UserRestoreConflict>();
                // The user GUID comes from the first subfolder, in the order the file store lists
                // them, whose name parses as a GUID. If the folder is missing or no name parses,
                // UserGuid stays Guid.Empty, which ValidateExtractedUserArchive reports as
                // CorruptFile.
                if (_fileStore.FolderExists(TempRestoreFolder))
                {
                    foreach (var folder in _fileStore.GetFoldersIn(TempRestoreFolder))
                    {
                        if (Guid.TryParse(Path.GetFileName(folder), out Guid userGuid))
                        {
                            UserGuid = userGuid;
                            break;
                        }
                    }
                }
            }

            public UserRestoreValidity ValidityResult { get; set; }

            /// <summary>
            /// Returns the live list rather than a snapshot, so callers see removals as conflicts
            /// are resolved.
            /// </summary>
            public IEnumerable<UserRestoreConflict> UnresolvedConflicts => _conflicts;

            public string TempRestoreFolder { get; }
            public Guid UserGuid { get; set; }
            public string UserFriendlyName { get; set; }
            public Version UserSettingsVersion { get; set; }
            public QuadaDorLoginToken QuadaDorLoginToken { get; }
            /// <summary>
            /// Set only through ResolveUserConflict; RestoreNameValidator and PrepareForRestore
            /// read it.
            /// </summary>
            public bool OverwriteUser { get; private set; }

            public string NewUserName { get; private set; }

            public NameValidationResult ValidateNewUserName(string newUserName) =>
                _nameValidator(newUserName, this);

            /// <summary>
            /// Does nothing unless UserAlreadyExists is pending. When overwriting, newUserName is
            /// ignored. When keeping both users, a valid name is stored, a taken name adds
            /// UserNameAlreadyExists, and any other result only logs. UserAlreadyExists is removed
            /// in every branch, so a second call does nothing. Example: overwrite false with a
            /// taken name leaves a single conflict, UserNameAlreadyExists, for
            /// ResolveUserNameConflict to clear.
            /// </summary>
            public void ResolveUserConflict(bool overwriteUser, string newUserName = null)
            {
                if (_conflicts.Contains(UserRestoreConflict.UserAlreadyExists))
                {
                    OverwriteUser = overwriteUser;
                    if (!overwriteUser && !string.IsNullOrEmpty(newUserName))
                    {
                        var validationResult = ValidateNewUserName(newUserName);
                        if (validationResult == NameValidationResult.Success)
                        {
                            NewUserName = newUserName;
                        }
                        else if (validationResult == NameValidationResult.AlreadyExists)
                        {
                            // AddConflict ignores duplicates, so a name conflict already found by
                            // ValidateUserProperties is not listed twice.
                            AddConflict(UserRestoreConflict.UserNameAlreadyExists);
                        }
                        else
                        {
                            _logger.LogWarning(
                                "Attempted to resolve user conflict with a copy of a user, but the new name was not valid. The name will be ignored in the restore.");
                        }
                    }

                    _conflicts.Remove(UserRestoreConflict.UserAlreadyExists);
                }
            }

            /// <summary>
            /// Clears UserNameAlreadyExists only when the new name validates as Success. Otherwise
            /// the conflict and NewUserName stay as they were, and PrepareForRestore keeps
            /// returning false.
            /// </summary>
            public void ResolveUserNameConflict(string newUserName)
            {
                if (_conflicts.Contains(UserRestoreConflict.UserNameAlreadyExists))
                {
                    var newNameValidationResult = _nameValidator(newUserName, this);
                    if ( newNameValidationResult == NameValidationResult.Success)
                    {
                        NewUserName = newUserName;
                        _conflicts.Remove(UserRestoreConflict.UserNameAlreadyExists);
                    }
                }
            }

            public void Dispose()
            {
                // Deletes the temp folder recursively, extracted user files included, so the state
                // must not be disposed before the restore has consumed those files.
                _fileStore.TryDeleteFolder(TempRestoreFolder, true);
            }

            public void AddConflict(UserRestoreConflict conflict)
            {
                // Keeps the conflict list free of duplicates, so Contains and Remove in the
                // resolve methods deal with at most one entry per conflict.
                if(!_conflicts.Contains(conflict))
                    _conflicts.Add(conflict);
            }
        }

        /// <summary>
        /// Composite filter used while zipping a user; each sub-delegate judges one kind of path,
        /// and an entry is kept only when all of them accept it.
        /// </summary>
        private class UserBackupFileProcessingDelegate : FileProcessingDelegate
        {
            private readonly IFileStore _fileStore;
            private readonly IAppPaths _appPaths;

            private readonly RestorePointsProcessingDelegate _restorePointsDelegate;
            private readonly UserBackupSettingsFileDelegate _userSettingsDelegate;
            private readonly BoardmakerLocalDataProcessingDelegate _boardmakerLocalDataDelegate;
            private readonly GoogleDataFileDelegate _googleDataDelegate;
            private readonly AutoBackupFileDelegate _autoBackupDelegate;

            public UserBackupFileProcessingDelegate([NotNull] IFileStore fileStore, [NotNull] IAppPaths appPaths,
                [NotNull] IUserDescriptor user)
            {
                _fileStore = fileStore;
                _appPaths = appPaths;
                _restorePointsDelegate = new RestorePointsProcessingDelegate(user);
                _userSettingsDelegate = new UserBackupSettingsFileDelegate(_fileStore, _appPaths, user.UserFolderPath);
                _boardmakerLocalDataDelegate = new BoardmakerLocalDataProcessingDelegate(user);
                _googleDataDelegate = new GoogleDataFileDelegate(user);
                _autoBackupDelegate = new AutoBackupFileDelegate(user);
            }

            /// <summary>
            /// The &amp;&amp; chain short-circuits, so the first delegate to reject a path stops
            /// the later ones from being asked.
            /// </summary>
            public override bool ProcessFile(string fileName) =>
                _restorePointsDelegate.ProcessFile(fileName) &&
                _userSettingsDelegate.ProcessFile(fileName) &&
                _boardmakerLocalDataDelegate.ProcessFile(fileName) &&
                _googleDataDelegate.ProcessFile(fileName) &&
                _autoBackupDelegate.ProcessFile(fileName);

            public override bool ProcessFolder(string folderName) =>
                _restorePointsDelegate.ProcessFolder(folderName) &&
                _userSettingsDelegate.ProcessFolder(folderName) &&
                _boardmakerLocalDataDelegate.ProcessFolder(folderName) &&
                _googleDataDelegate.ProcessFolder(folderName) &&
                _autoBackupDelegate.ProcessFolder(folderName);

            /// <summary>
            /// Only the settings delegate substitutes a stream; every other path falls through to
            /// the base implementation.
            /// </summary>
            public override Stream OpenReadStream(string filePath) => _userSettingsDelegate.OpenReadStream(filePath);

            private class UserBackupSettingsFileDelegate : FileProcessingDelegate
            {
                private readonly IFileStore _fileStore;
                private readonly IAppPaths _appPaths;
                private readonly string _settingsFilePath;

                public UserBackupSettingsFileDelegate(IFileStore fileStore, IAppPaths appPaths, string userFolderPath)
                {
                    _fileStore = fileStore;
                    _appPaths = appPaths;
                    // The settings path is resolved once, at construction. If no settings file
                    // exists, the path is null and no archived file is treated as the settings
                    // file.
                    _settingsFilePath = GetSettingsFile(userFolderPath, _fileStore);
                }

                public override Stream OpenReadStream(string filePath)
                {
                    // The comparison is exact and ordinal, so the same path written in another
                    // form, such as different letter case, is read through the base stream.
                    if (!string.Equals(filePath, _settingsFilePath))
                        return base.OpenReadStream(filePath);

                    // The live settings database is never modified: a uniquely named copy in the
                    // temp directory is scrubbed of its QuadaDor password, and that copy is
                    // streamed into the archive. A failed copy throws instead of archiving the
                    // original file.
                    var tempPath = Path.Combine(_appPaths.TempDir, $"{Guid.NewGuid()}.tmp");
                    if (!_fileStore.TryCopy(filePath, tempPath))
                        throw new IOException("Failed to copy user settings file");

                    // open the settings file to clear the quadaDor password
                    IUserDescriptorExtensions.ClearQuadaDorPassword(tempPath);
                    return _fileStore.OpenRead(tempPath);
                }
            }

            /// <summary>
            /// Leaves superseded page-set files out of the sync restore point folders, keeping only
            /// the newest page set in each folder.
            /// </summary>
            private class RestorePointsProcessingDelegate : FileProcessingDelegate
            {
                private readonly List<string> _blacklist;
                private readonly string _syncRestorePointsFolderPath;

                public RestorePointsProcessingDelegate([NotNull] IUserDescriptor user)
                {
                    _syncRestorePointsFolderPath = user.GetSyncRestorePointsFolder();
                    // The blacklist is built once, when the backup delegate is created, from
                    // whatever is on disk at that moment.
                    _blacklist = FindSyncRestorePointsToBlacklistFromUserBackup();
                }

                private List<string> FindSyncRestorePointsToBlacklistFromUserBackup()
                {
                    var blackList = new List<string>();
                    if (Directory.Exists(_syncRestorePointsFolderPath))
                    {
                        foreach (var restorePointPath in Directory.GetDirectories(_syncRestorePointsFolderPath))
                        {
                            var searchPattern = "*" + LocalUserService.PageSetFileExtension;
                            // Within each restore point folder, page-set files are sorted newest
                            // first by last write time and every file but the first is
                            // blacklisted. Example: three files written in turn keep the last one
                            // written and exclude the other two; a folder with a single file
                            // excludes nothing.
                            var oldPagesetsFiles = new DirectoryInfo(restorePointPath).GetFiles(searchPattern)
                                .OrderByDescending(f => f.LastWriteTime)
                                .Skip(1) // latest file is the actual LKG
                                .Select(f => f.FullName)
                                .ToList();
                            blackList.AddRange(oldPagesetsFiles);
                        }
                    }

                    return blackList;
                }

                public override bool ProcessFile(string fileName)
                {
                    // Matches full paths exactly with List.Contains, which is a linear scan for
                    // every file offered.
                    if (_blacklist.Contains(fileName))
                        return false;
                    return true;
                }
            }

            private class BoardmakerLocalDataProcessingDelegate : FileProcessingDelegate
            {
                private readonly string _boardmakerLocalDataPath;

                public BoardmakerLocalDataProcessingDelegate(IUserDescriptor user)
                {
                    _boardmakerLocalDataPath = user.GetBoardmakerLocalDataPath();
                }

                /// <summary>
                /// Skips the user's local-data folder on an exact path match; any other folder
                /// defers to the base decision.
                /// </summary>
                public override bool ProcessFolder(string folderName) => 
                    !string.Equals(folderName, _boardmakerLocalDataPath) && base.ProcessFolder(folderName);
            }

            private class GoogleDataFileDelegate : FileProcessingDelegate
            {
                private readonly string _googleDataFilePath;

                public GoogleDataFileDelegate(IUserDescriptor user)
                {
                    _googleDataFilePath = user.GetGoogleDataFilePath();
                }

                /// <summary>
                /// Drops the single data file whose path the user descriptor gives; the comparison
                /// is exact and case-sensitive.
                /// </summary>
                public override bool ProcessFile(string fileName) => !string.Equals(fileName, _googleDataFilePath) && base.ProcessFile(fileName);
            }

            private class AutoBackupFileDelegate : FileProcessingDelegate
            {
                private readonly string _autoBackupFolder;

                public AutoBackupFileDelegate(IUserDescriptor user)
                {
                    _autoBackupFolder = user.GetAutoBackupsFolder();
                }
                /// <summary>
                /// Excludes the user's auto-backups folder from the archive on an exact path match.
                /// </summary>
                public override bool ProcessFolder(string folderName) => !string.Equals(folderName, _autoBackupFolder) && base.ProcessFolder(folderName);
            }
        }

        // restore validation helpers

        private UserRestoreState ValidateExtractedUserArchive(
            string extractedUserPath,
            QuadaDorLoginToken loginToken,
            IEnumerable<IUserDescriptor> existingUsers,
            Func<string, IUserRestoreState, NameValidationResult> nameValidator,
            CancellationToken cancellationToken)
        {
            // The state starts as OK and each check can downgrade it. It is always returned and
            // never thrown, so the caller receives it even when the archive is invalid.
            var state = new UserRestoreState(_logger, extractedUserPath, UserRestoreValidity.OK, loginToken, nameValidator, _fileStore);

            // find users to import from backup - roll these info conflicts if they clash with existing user IDs as any selections will
            // already have been determined on backup prompt

            var userGuid = state.UserGuid;
            // An extraction with no GUID-named folder contains no user and is reported as
            // CorruptFile.
            if (userGuid == Guid.Empty)
            {
                _logger.LogInformation("No user guid folder found in user backup");
                state.ValidityResult = UserRestoreValidity.CorruptFile;
                return state;
            }

	        // On cancellation the state is returned as validated so far, still marked OK; the
	        // completion callback reports the cancellation separately.
	        if (cancellationToken.IsCancellationRequested)
		        return state;

	        // validate user
	        ValidateUserProperties(state, userGuid, existingUsers);
            // Page sets are checked only after the settings pass, so a settings problem is the one
            // that gets reported.
            if (state.ValidityResult != UserRestoreValidity.OK)
                return state;

            if (cancellationToken.IsCancellationRequested)
		        return state;

			// validate page sets
			ValidatePageSets(state, cancellationToken);

            return state;
        }

        /// <summary>
        /// Reads the name and version from the extracted settings database, rejects a version newer
        /// than this build, and then compares the user with each existing user. A matching GUID
        /// gives UserAlreadyExists; failing that, a case-insensitive name match gives
        /// UserNameAlreadyExists. Both conflicts can be recorded when different existing users
        /// match.
        /// </summary>
        private void ValidateUserProperties(UserRestoreState restoreState, Guid userGuid, IEnumerable<IUserDescriptor> existingUsers)
        {
            var settingsFilePath = GetSettingsFile(restoreState, _fileStore);
            if (settingsFilePath == null)
            {
                _logger.LogInformation("No user settings file found in user backup");
                restoreState.ValidityResult = UserRestoreValidity.InvalidUserSettings;
                return;
            }

            if (!GetSettingsProperties(settingsFilePath, out var userName, out var userVersion))
            {
                _logger.LogInformation("No user settings file found in user backup");
                restoreState.ValidityResult = UserRestoreValidity.InvalidUserSettings;
                return;
            }

            restoreState.UserFriendlyName = userName;
            restoreState.UserSettingsVersion = userVersion;
            // Example: a backup at version 5.2 checked against a build at 5.1 gives
            // NewVersionRequired, while an equal or older version carries on to the conflict
            // checks.
            if (userVersion > SnapVersions.UserVersion)
            {
                _logger.LogInformation($"User backup is at version {userVersion} but Snap is at {SnapVersions.UserVersion}");
                restoreState.ValidityResult = UserRestoreValidity.NewVersionRequired;
                return;
            }

            foreach (var existingUser in existingUsers)
            {
                if (existingUser.UniqueId == userGuid)
                {
                    restoreState.AddConflict(UserRestoreConflict.UserAlreadyExists);
                }
                else if (string.Equals(existingUser.FriendlyName, userName, StringComparison.CurrentCultureIgnoreCase))
                {
                    restoreState.AddConflict(UserRestoreConflict.UserNameAlreadyExists);
                }
            }
        }

        /// <summary>
        /// Fails with InvalidPageSet when the user folder holds no page-set files. Otherwise the
        /// first page set whose schema is newer than this build's stops the loop with
        /// NewVersionRequired.
        /// </summary>
        private void ValidatePageSets(UserRestoreState restoreState, CancellationToken cancellationToken)
        {
            var pageSetDescriptors = GetPageSets(restoreState, _fileStore).ToList();
            if (!pageSetDescriptors.Any())
            {
                _logger.LogInformation("No page sets found in user backup");
                restoreState.ValidityResult = UserRestoreValidity.InvalidPageSet;
                return;
            }

            foreach (var pageSet in pageSetDescriptors)
            {
                if (pageSet.SchemaVersion > SnapVersions.PageSetSchemaVersion)
                {
                    _logger.LogInformation($"Page set is at version {pageSet.SchemaVersion} but Snap schema is at {SnapVersions.PageSetSchemaVersion}");
                    restoreState.ValidityResult = UserRestoreValidity.NewVersionRequired;
                    return;
                }

                if (cancellationToken.IsCancellationRequested)
                    return;
            }
        }

        /// <summary>
        /// Column descriptors built from UserSettings properties; the queries below interpolate
        /// these descriptors and their TableName straight into the SQL text.
        /// </summary>
        private static readonly TableColumn NameColumn = TableColumn.Factory<UserSettings, string>(userSettings => userSettings.Name);
        private static readonly TableColumn VersionColumn = TableColumn.Factory<UserSettings, string>(userSettings => userSettings.Version);
        private static readonly TableColumn QuadaDorEmailColumn = TableColumn.Factory<UserSettings, string>(userSettings => userSettings.MyTbdEmailAddress);
        private static readonly TableColumn QuadaDorPasswordColumn = TableColumn.Factory<UserSettings, byte[]>(userSettings => userSettings.MyTbdPassword);

        /// <summary>
        /// Opens the settings database read-only and reads the name and version from the first row.
        /// It returns false when the query fails, when the table is empty (First throws), or when
        /// the version does not parse. When the version is bad, friendlyName may already be set.
        /// </summary>
        private bool GetSettingsProperties(string userSettingsFilePath, out string friendlyName, out Version version)
        {
            friendlyName = string.Empty;
            version = new Version("0.0");
            try
            {
                using (var connection = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), userSettingsFilePath, SQLiteOpenFlags.ReadOnly, true))
                {
                    // The aliases Item1 and Item2 let SQLite.Net map the row onto the properties
                    // of MutableTuple.
                    var query = $"SELECT {NameColumn} AS Item1, {VersionColumn} AS Item2 FROM {NameColumn.TableName}";
                    var result = connection.Query<MutableTuple<string, string>>(query).First();
                    friendlyName = result.Item1;
                    // On failure TryParse sets version to null, replacing the 0.0 default.
                    if (!Version.TryParse(result.Item2, out version))
                    {
                        _logger.LogInformation("User settings version string was invalid");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation(ex, "Failed to retrieve name and version from settings file");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rename the user and clear the password, if needed
        /// </summary>
        private void UpdatePropertiesBeforeRestore([NotNull] IUserRestoreState precheckedState)
        {
            // Opens the extracted copy read-write. None of the UPDATE statements has a WHERE
            // clause, so each one changes every row in the settings table.
            using (var connection = new SQLiteConnection(_sqlitePlatform, GetSettingsFile(precheckedState, _fileStore), SQLiteOpenFlags.ReadWrite, true))
            {
                if (!string.IsNullOrEmpty(precheckedState.NewUserName))
                {
                    var updateNameQuery = $"UPDATE {NameColumn.TableName} SET {NameColumn} = ?";
                    connection.Execute(updateNameQuery, precheckedState.NewUserName);
                }

                // if there is no email address for quadaDor saved for this user
                // , we assign the currently logged into restore dialog user email (if there is one)
                var exists = connection.ExecuteScalar<string>(
                    $"SELECT {QuadaDorEmailColumn} FROM {QuadaDorEmailColumn.TableName} LIMIT 1");
                // When the archived user has no stored email and the restore dialog holds a
                // logged-in token, that account's email is written and the password is cleared. In
                // every other case only the password is cleared, so the restored settings never
                // keep a stored password.
                if (string.IsNullOrEmpty(exists) &&
                    precheckedState.QuadaDorLoginToken != null && precheckedState.QuadaDorLoginToken.IsLoggedIn)
                {
                    var quadaDorEmailQuery = $"UPDATE {QuadaDorEmailColumn.TableName} SET {QuadaDorEmailColumn} = ?, {QuadaDorPasswordColumn} = NULL";
                    connection.Execute(quadaDorEmailQuery, precheckedState.QuadaDorLoginToken.LatestLoginInfo.Email);
                }
                else
                {
                    var quadaDorPasswordClearQuery = $"UPDATE {QuadaDorPasswordColumn.TableName} SET {QuadaDorPasswordColumn} = NULL";
                    connection.Execute(quadaDorPasswordClearQuery);
                }
            }
        }

        /// <summary>
        /// We want to delete any lingering receipt file, on restore
        /// </summary>
        private void ClearQuadaDorReceipt(IUserRestoreState restoreState)
        {
            // The receipt sits directly in the user's GUID folder inside the temp extraction; when
            // the file is absent, nothing is deleted.
            var brametoMyReceiptFilePath = Path.Combine(GetRootUserFolder(restoreState), LocalUserService.MyTbdReceiptFileName);

            if (_fileStore.Exists(brametoMyReceiptFilePath))
                _fileStore.TryDeleteFile(brametoMyReceiptFilePath);
        }

        /// <summary>
        /// Moves every extracted file from the old GUID folder into a new GUID folder beside it and
        /// removes the old folder. It then updates UserGuid, so GetRootUserFolder and
        /// GetSettingsFile follow the new location.
        /// </summary>
        private string CreateCopyOfUser(IUserRestoreState precheckedState)
        {
            var newUserGuid = Guid.NewGuid();
            var newUserFolderPath = Path.Combine(precheckedState.TempRestoreFolder, newUserGuid.ToString());
            // rename the restore point's root folder to a new GUID to avoid conflicts
            var restorePointRootUserFolder = GetRootUserFolder(precheckedState);
            _fileStore.MoveFolderContentsRecursively(restorePointRootUserFolder, newUserFolderPath);
            _fileStore.TryDeleteFolder(restorePointRootUserFolder, false);
            precheckedState.UserGuid = newUserGuid;
            return newUserFolderPath;
        }

        /// <summary>
        /// Looks only at the top level of the folder and matches the settings file name exactly,
        /// letter case included; returns null when there is no match.
        /// </summary>
        private static string GetSettingsFile(string rootUserFolder, IFileStore fileStore) => fileStore.GetFilesIn(rootUserFolder).FirstOrDefault(file => string.Equals(LocalUserService.SettingsFileName, Path.GetFileName(file), StringComparison.Ordinal));

        /// <summary>
        /// Takes top-level files with the page-set extension, matched case-insensitively, and wraps
        /// each one in a LocalPageSetDescriptor. The query is lazy, so the folder is read only when
        /// the result is enumerated.
        /// </summary>
        private static IEnumerable<IPageSetDescriptor> GetPageSets(IUserRestoreState restoreState, IFileStore fileStore) => fileStore.GetFilesIn(GetRootUserFolder(restoreState)).Where(f => string.Equals(Path.GetExtension(f), LocalUserService.PageSetFileExtension, StringComparison.OrdinalIgnoreCase)).Select(f => new LocalPageSetDescriptor(f));

        /// <summary>
        /// Depends on the current UserGuid, so every path derived from it changes after
        /// CreateCopyOfUser assigns a new GUID.
        /// </summary>
        private static string GetRootUserFolder(IUserRestoreState restoreState) => Path.Combine(restoreState.TempRestoreFolder, restoreState.UserGuid.ToString());
    }
}
