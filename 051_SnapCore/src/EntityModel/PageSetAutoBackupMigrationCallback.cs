using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Services;
using SQLite.Net;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Copies a page set file into the user's auto-backup folder before its schema is migrated.
    /// </summary>
    public class PageSetAutoBackupMigrationCallback : IMigrationCallback
    {
        #region Fields

        private readonly ILogger _logger;
        private readonly string _filePath;
        private readonly IUserDescriptor _user;
        private string _backedUpFile;

        #endregion

        #region Ctor

        public PageSetAutoBackupMigrationCallback(IUserDescriptor user, string filePath)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<PageSetAutoBackupMigrationCallback>>();
            _user = user;
            _filePath = filePath;
        }

        #endregion

        #region IMigrationCallback Implementation

        public void AboutToRunMigrationStep(IConnectionOwner<SQLiteConnection> connectionOwner, Version inputSchemaVersion, Version outputSchemaVersion)
        {
            // A backup is attempted before each step until one succeeds; after that, later steps
            // reuse it. The name always uses the final schema version, not this step's output
            // version. A null user means no folder and therefore no backup.
            _backedUpFile = _backedUpFile ?? MaybeCreateBackupBeforeMigrating(_user?.GetAutoBackupsFolder(), _filePath, inputSchemaVersion, SnapVersions.PageSetSchemaVersion);
        }

        public void MigrationStepCompleted(IConnectionOwner<SQLiteConnection> connectionOwner, Version inputSchemaVersion, Version outputSchemaVersion)
        {
            // nothing to do on success
        }

        public void MigrationStepFailed(IConnectionOwner<SQLiteConnection> connectionOwner, Version inputSchemaVersion, Version outputSchemaVersion)
        {
            // nothing to do
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the new backup path, or null when there is no folder, when the backup already
        /// exists, or when copying fails.
        /// </summary>
        private string MaybeCreateBackupBeforeMigrating(string backupDirectory, string filePath, Version fromVersion, Version toVersion)
        {
            if (string.IsNullOrEmpty(backupDirectory))
            {
                return null;
            }

            var pageSetFileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            var pageSetExtension = Path.GetExtension(filePath);
            // For example, "Core.sps" migrated from 1.2 to 1.5 gives "Core_1_2_1_5.sps".
            var backupFileName = pageSetFileNameWithoutExtension + "_" + fromVersion.ToString().Replace('.', '_') + "_" + toVersion.ToString().Replace('.', '_') + pageSetExtension;
            var backupFilePath = Path.Combine(backupDirectory, backupFileName);
            if (File.Exists(backupFilePath))
            {
                // this backup has already been made
                return null;
            }

            try
            {
                Directory.CreateDirectory(backupDirectory);
                // The copy is made under a temporary name first; the older backups of this set,
                // ignoring case, are deleted only once it exists, so only the newest backup remains.
                var tempBackupFilePath = backupFilePath + ".tmp";
                File.Copy(filePath, tempBackupFilePath, true);
                DeleteOldPageSetBackups(backupDirectory, filePath);
                File.Move(tempBackupFilePath, backupFilePath);
                return backupFilePath;
            }
            catch (Exception e)
            {
                // A failed backup is logged but never stops the migration.
                _logger.LogError(e, "Failed to create auto page set backup before migration");
            }

            return null;
        }

        private static void DeleteOldPageSetBackups(string backupDirectory, string filePath)
        {
            if (!Directory.Exists(backupDirectory))
            {
                return;
            }

            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);
            // Schema versions have two parts, so a backup name is the set's name and four numbers
            // ("Core_1_2_4_20"); a set named "Core_2" does not match the pattern of "Core".
            var backupNamePattern = "^" + Regex.Escape(fileName) + @"(_\d+){4}$";
            var backupFilePaths = Directory.GetFiles(backupDirectory).Where(f => string.Equals(Path.GetExtension(f), extension, StringComparison.OrdinalIgnoreCase) && Regex.IsMatch(Path.GetFileNameWithoutExtension(f), backupNamePattern, RegexOptions.IgnoreCase));
            foreach (var backupFilePath in backupFilePaths)
            {
                // Each delete is guarded on its own so that one locked file does not stop the rest
                // from being removed.
                try
                {
                    File.Delete(backupFilePath);
                }
                catch
                {
                    // this is only used for backups, so if it fails, just ignore it
                }
            }
        }

        #endregion
    }
}
