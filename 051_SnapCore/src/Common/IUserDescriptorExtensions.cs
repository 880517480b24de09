using System;
using System.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Snap.Core.Common
{
    /// <summary>
    ///     Provides extensions methods for the <see cref="IUserDescriptor"/> type.
    /// </summary>
    public static class IUserDescriptorExtensions
    {
        /// <summary>
        ///     Tries to get the my TBD email address.
        /// </summary>
        /// <param name="userDescriptor"></param>
        /// <returns></returns>
        public static string TryGetQuadaDorEmailAddress(this IUserDescriptor userDescriptor)
        {
            try
            {
                // ReadWrite without Create fails on a missing settings file and does not create
                // one; the catch turns that failure into null.
                using (var settingsConnection = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), GetSettingsFilePath(userDescriptor), SQLiteOpenFlags.ReadWrite))
                {
                    // Only the first row's value is read; an empty table also gives null.
                    return settingsConnection.ExecuteScalar<string>("SELECT MyTbdEmailAddress FROM UserSettings");
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing table or column, is reported as no address.
                return null;
            }
        }

        /// <summary>
        /// Clears the my TBD receipt. Note: Assumes TDConnect client is not running.
        /// </summary>
        /// <param name="userDescriptor">The user descriptor.</param>
        public static void ClearQuadaDorReceipt(this IUserDescriptor userDescriptor)
        {
            var fileStore = CoreIoc.Provider.Resolve<Snap.Core.IO.IFileStore>();
            string receiptPath = Path.Combine(userDescriptor.UserFolderPath, LocalUserService.MyTbdReceiptFileName);
            // A missing receipt file makes this a no-op.
            if (fileStore.Exists(receiptPath))
            {
                // this will signal the TDconnect client the data has been cleared and it will reset itself automatically
                fileStore.DeleteFile(receiptPath);
            }
        }

        /// <summary>
        ///     Clears the my TBD password.
        /// </summary>
        /// <param name="userDescriptor"></param>
        public static void ClearQuadaDorPassword(this IUserDescriptor userDescriptor)
        {
            ClearQuadaDorPassword(userDescriptor.GetSettingsFilePath());
        }

        /// <summary>
        ///     Clears the my TBD password given a settings file path where table 'UserSettings' exists
        /// </summary>
        /// <param name="settingsFilePath"></param>
        public static void ClearQuadaDorPassword(this string settingsFilePath)
        {
            // Failures are swallowed, so the caller cannot tell whether the password was cleared.
            try
            {
                using (var settingsConnection = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), settingsFilePath, SQLiteOpenFlags.ReadWrite))
                {
                    // There is no WHERE clause, so every row in UserSettings loses its password.
                    string query = "UPDATE UserSettings SET MyTbdPassword = NULL";
                    settingsConnection.Execute(query);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Gets the sync restore point folder for the specified user
        /// </summary>
        /// <param name="userDescriptor"></param>
        public static string GetSyncRestorePointsFolder(this IUserDescriptor userDescriptor)
        {
            return Path.Combine(userDescriptor.UserFolderPath, LocalUserService.SyncRestorePointsFolder);
        }

        /// <summary>
        ///     Gets the sync restore point folder for the specified user and page set.
        /// </summary>
        /// <param name="userDescriptor"></param>
        /// <param name="pageSetDescriptor"></param>
        /// <returns></returns>
        public static string GetSyncRestorePointsFolder(this IUserDescriptor userDescriptor, IPageSetDescriptor pageSetDescriptor)
        {
            // Each page set gets its own subfolder, named by its UniqueId.
            return Path.Combine(GetSyncRestorePointsFolder(userDescriptor), pageSetDescriptor.UniqueId.ToString());
        }

        /// <summary>
        /// Gets the Boardmaker local data path.
        /// </summary>
        /// <param name="userDescriptor">The user descriptor.</param>
        /// <returns>Path to the user directory that contains Boardmaker local data.</returns>
        public static string GetBoardmakerLocalDataPath(this IUserDescriptor userDescriptor)
        {
            return Path.Combine(userDescriptor.UserFolderPath, "BoardmakerLocalData");
        }

        /// <summary>
        ///     Gets the Google data file path
        /// </summary>
        /// <param name="userDescriptor"></param>
        /// <returns></returns>
        public static string GetGoogleDataFilePath(this IUserDescriptor userDescriptor)
        {
            return Path.Combine(userDescriptor.UserFolderPath, "ga.data");
        }

        /// <summary>
        ///     Gets the file path to the settings file
        /// </summary>
        /// <param name="userDescriptor"></param>
        /// <returns></returns>
        private static string GetSettingsFilePath(this IUserDescriptor userDescriptor)
        {
            return Path.Combine(userDescriptor.UserFolderPath, LocalUserService.SettingsFileName);
        }

        /// <summary>
        ///     Gets the auto backups folder.
        /// </summary>
        /// <param name="userDescriptor"></param>
        /// <returns></returns>
        public static string GetAutoBackupsFolder(this IUserDescriptor userDescriptor)
        {
            return Path.Combine(userDescriptor.UserFolderPath, LocalUserService.AutoBackupFolder);
        }
    }
}
