/*
 * Schema migrators for a local user's settings database from version 1.25 through 1.31, plus a
 * descriptor that identifies a user folder on disk. The 1.26 to 1.31 migrators each declare the
 * version they read and the version they write, which links them into a chain. Most steps only add
 * UserSettings columns with a default value. The 1.25 and 1.29 steps also rewrite values from
 * existing data, and later steps depend on earlier ones: 1.29 writes the mix-feedback columns
 * created by 1.27. LocalUserDescriptor.Factory probes a folder, reads the user's display name from
 * its settings database and disposes that connection before returning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using SQLite.Net.Interop;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.Utilities;

namespace Snap.Core.Services.Impl
{
    public partial class LocalUserService : IUserService, INotifyPropertyChanged
    {
        #region LocalUserDBMigrator_1_25

        private partial class LocalUserDBMigrator_1_25 : IDBMigrator
        {
            /// <summary>
            /// Adds the new gaze, auditory touch and top-bar navigation columns first, then copies
            /// legacy eye-control offscreen settings; the GazeSelectionOffscreenSleep column must
            /// exist before MigrateLegacyOffscreenMenuSettings can write it.
            /// </summary>
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionOffscreenSleep", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionOffscreenNativeAccess", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchHoldTime", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchReleaseTime", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchDelayTime", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchSelectionFeedbackSound", "int", 0);

                // Unlike most columns added here, highlight type and thickness start at 1 rather
                // than 0.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchHighlightType", "int", 1);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchHighlightColor", "int", 0xFF0D51D8u);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchHighlightThickness", "int", 1);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchFeedbackOutputDeviceId", "varchar", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchRequireTwoSelections", "int", 0);

                // One top-bar navigation column per access method (touch enter, touch exit,
                // auditory touch, mouse dwell, gaze selection), all defaulting to 1.
                AddColumnIfNotExists(connectionOwner, "UserSettings",
                    "TouchEnterTopBarNavButtonsAccessible", "int", 1);

                AddColumnIfNotExists(connectionOwner, "UserSettings",
                    "TouchExitTopBarNavButtonsAccessible", "int", 1);

                AddColumnIfNotExists(connectionOwner, "UserSettings",
                    "AuditoryTouchTopBarNavButtonsAccessible", "int", 1);

                AddColumnIfNotExists(connectionOwner, "UserSettings",
                    "MouseDwellTopBarNavButtonsAccessible", "int", 1);

                AddColumnIfNotExists(connectionOwner, "UserSettings",
                    "GazeSelectionTopBarNavButtonsAccessible", "int", 1);

                // Legacy values are copied only when an IEyeControlWrapper is registered and
                // returns settings; otherwise the new columns keep the defaults given above.
                if (CoreIoc.Provider.TryResolve<IEyeControlWrapper>(out IEyeControlWrapper eyeControlWrapper))
                {
                    LegacyEyeControlSettings legacySettings = eyeControlWrapper.GetLegacySettings();

                    if (legacySettings != null)
                    {
                        MigrateLegacyOffscreenMenuSettings(connectionOwner, legacySettings);
                    }
                }
            }

            /// <summary>
            /// The sleep flag is honoured only when the legacy offscreen menu was enabled. Example:
            /// menu on and sleep off sets GazeSelectionOffscreenPause to 1 and leaves
            /// GazeSelectionOffscreenSleep at 0; menu off changes nothing at all.
            /// </summary>
            private void MigrateLegacyOffscreenMenuSettings(
                IConnectionOwner<SQLiteConnection> connectionOwner, LegacyEyeControlSettings legacySettings)
            {
                if (!legacySettings.OffscreenMenuEnabled)
                {
                    return;
                }

                // The UPDATE has no WHERE clause, so the value is set on every UserSettings row.
                connectionOwner.Execute(
                    db => db.Execute(
                        "UPDATE UserSettings SET GazeSelectionOffscreenPause = 1"));

                if (legacySettings.OffscreenSleepOnGazeEnabled)
                {
                    connectionOwner.Execute(
                        db => db.Execute(
                            "UPDATE UserSettings SET GazeSelectionOffscreenSleep = 1"));
                }
            }
        }

        #endregion

        #region LocalUserDBMigrator_1_26

        private class LocalUserDBMigrator_1_26 : IDBMigrator
        {
            /// <summary>
            /// InputVersion and OutputVersion link this migrator to its neighbours: it accepts a
            /// 1.25 database and yields 1.26, and the next migrator starts from 1.26.
            /// </summary>
            public Version InputVersion => V1_25;
            public Version OutputVersion => V1_26;
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                AddColumnIfNotExists(connectionOwner, "UserSettings", "AutocapitalizeMessageWindow", "int", 1);
            }
        }

        #endregion

        #region LocalUserDBMigrator_1_27

        private class LocalUserDBMigrator_1_27 : IDBMigrator
        {
            public Version InputVersion => V1_26;
            public Version OutputVersion => V1_27;

            /// <summary>
            /// Creates the per-access-method mix-feedback columns at 0; the 1.29 migrator later
            /// sets some of them to 1, so this step has to run before it.
            /// </summary>
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchButtonBoundaryFeedbackSound",
                    "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchExitMixFeedback", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchMixFeedback", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningMixFeedback", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "MouseDwellMixFeedback", "int", 0);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionMixFeedback", "int", 0);
            }

            private class VoiceLanguages
            {
                public int Id { get; set; }
                public string Language { get; set; }
            }
        }

        #endregion

        #region LocalUserDBMigrator_1_28

        private class LocalUserDBMigrator_1_28 : IDBMigrator
        {
            public Version InputVersion => V1_27;
            public Version OutputVersion => V1_28;

            /// <summary>
            /// Each access method gets its own feedback volume column, all starting at 100.
            /// </summary>
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchExitFeedbackVolume", "int", 100);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "AuditoryTouchFeedbackVolume", "int", 100);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningFeedbackVolume", "int", 100);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "MouseDwellFeedbackVolume", "int", 100);

                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionFeedbackVolume", "int", 100);
            }
        }

        #endregion

        #region LocalUserDBMigrator_1_29

        /// <summary>
        /// Adds no columns; it fills in the mix-feedback flags created by 1.27 from device settings
        /// already stored.
        /// </summary>
        private class LocalUserDBMigrator_1_29 : IDBMigrator
        {
            /// <summary>
            /// Only these five members exist, and each has a column-name pair in
            /// GetAccessMethodColumnNames.
            /// </summary>
            private enum AccessMethodType_V1_28
            {
                TouchExit = 2,
                MouseDwell = 3,
                Scanning = 4,
                GazeSelection = 5,
                AuditoryTouch = 6
            }

            public Version InputVersion => V1_28;
            public Version OutputVersion => V1_29;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                MigrateFeedbackMixing(connectionOwner);
            }

            /// <summary>
            /// Runs one independent read-compare-update per access method, in the order
            /// EnumerateSupportedAccessMethodTypes yields them.
            /// </summary>
            private static void MigrateFeedbackMixing(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                foreach (AccessMethodType_V1_28 accessMethodType in EnumerateSupportedAccessMethodTypes())
                {
                    MigrateAudioFeedbackForAccessMethod(connectionOwner, accessMethodType);
                }
            }

            /// <summary>
            /// Sets the access method's mix-feedback flag to 1 when its feedback output device
            /// differs from the speech output device; otherwise the flag is left untouched.
            /// </summary>
            private static void MigrateAudioFeedbackForAccessMethod(
                IConnectionOwner<SQLiteConnection> connectionOwner, AccessMethodType_V1_28 accessMethodType)
            {
                const string userSettingsTableName = "UserSettings";
                const string speechOutputDeviceIdColumnName = "SpeechOutputDeviceId";

                (string accessMethodFeedbackOutputDeviceIdColumnName, string accessMethodMixFeedbackColumnName) =
                    GetAccessMethodColumnNames(accessMethodType);

                // ExecuteScalar takes the first column of the first row, so only one UserSettings
                // row is consulted, while the UPDATE below writes every row.
                string speechOutputDeviceId = connectionOwner.Execute(db =>
                    db.ExecuteScalar<string>($"SELECT {speechOutputDeviceIdColumnName} from {userSettingsTableName}"));

                string accessMethodFeedbackOutputDeviceId = connectionOwner.Execute(db =>
                    db.ExecuteScalar<string>(
                        $"SELECT {accessMethodFeedbackOutputDeviceIdColumnName} from {userSettingsTableName}"));

                // Ordinal comparison: a difference only in letter case counts as a different
                // device, and two nulls count as the same. Example: speech "A" and TouchExit "B"
                // gives false, so TouchExitMixFeedback becomes 1; "A" and "A" returns early.
                bool speechAndAccessMethodAreTheSameDevice = string.Equals(
                    speechOutputDeviceId, accessMethodFeedbackOutputDeviceId, StringComparison.Ordinal);

                if (speechAndAccessMethodAreTheSameDevice)
                {
                    return;
                }

                connectionOwner.Execute(db =>
                    db.Execute($"UPDATE {userSettingsTableName} SET {accessMethodMixFeedbackColumnName} = 1"));
            }

            /// <summary>
            /// Maps an access method to its feedback-device and mix-feedback column names; the
            /// throw is never reached from EnumerateSupportedAccessMethodTypes, because every value
            /// it yields has a case.
            /// </summary>
            private static (string feedbackDeviceColumnName, string mixFeedbackColumnName) GetAccessMethodColumnNames(
                AccessMethodType_V1_28 accessMethodType)
            {
                switch (accessMethodType)
                {
                    case AccessMethodType_V1_28.TouchExit:
                        return ("TouchExitFeedbackOutputDeviceId", "TouchExitMixFeedback");
                    case AccessMethodType_V1_28.MouseDwell:
                        return ("MouseDwellFeedbackOutputDeviceId", "MouseDwellMixFeedback");
                    case AccessMethodType_V1_28.Scanning:
                        return ("ScanningFeedbackOutputDeviceId", "ScanningMixFeedback");
                    case AccessMethodType_V1_28.GazeSelection:
                        return ("GazeSelectionFeedbackOutputDeviceId", "GazeSelectionMixFeedback");
                    case AccessMethodType_V1_28.AuditoryTouch:
                        return ("AuditoryTouchFeedbackOutputDeviceId", "AuditoryTouchMixFeedback");
                }
                throw new InvalidOperationException($"{accessMethodType} does not support audio mixing");
            }

            /// <summary>
            /// Lists the access methods to migrate; a value added here also needs a case in
            /// GetAccessMethodColumnNames, or the migration throws.
            /// </summary>
            private static IEnumerable<AccessMethodType_V1_28> EnumerateSupportedAccessMethodTypes()
            {
                yield return AccessMethodType_V1_28.TouchExit;
                yield return AccessMethodType_V1_28.MouseDwell;
                yield return AccessMethodType_V1_28.Scanning;
                yield return AccessMethodType_V1_28.GazeSelection;
                yield return AccessMethodType_V1_28.AuditoryTouch;
            }
        }

        #endregion

        #region LocalUserDBMigrator_1_30

        private class LocalUserDBMigrator_1_30 : IDBMigrator
        {
            public Version InputVersion => V1_29;
            public Version OutputVersion => V1_30;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                AddColumnIfNotExists(connectionOwner, "UserSettings", "AutomaticallySpeakSentences", "int", 0);
            }
        }

        #endregion

        #region LocalUserDBMigrator_1_31

        private class LocalUserDBMigrator_1_31 : IDBMigrator
        {
            public Version InputVersion => V1_30;
            public Version OutputVersion => V1_31;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // This column starts with a null default rather than a number.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "SerializedElevenLabsSettings", "varchar", null);
            }
        }

        #endregion

        #region LocalUserDescriptor

        /// <summary>
        /// Identifies a user folder by its GUID folder name, its path and its display name, and
        /// compares equal to any IUserDescriptor with the same UniqueId.
        /// </summary>
        private class LocalUserDescriptor : IUserDescriptor, IEquatable<IUserDescriptor>
        {
            public LocalUserDescriptor(string folderPath, Guid uniqueId, string friendlyName)
            {
                UserFolderPath = folderPath;
                UniqueId = uniqueId;
                FriendlyName = friendlyName;
            }

            public Guid UniqueId { get; }

            public string FriendlyName { get; }

            /// <summary>
            /// Equality uses UniqueId alone, so descriptors that differ in path or name but share a
            /// GUID are equal; null is never equal.
            /// </summary>
            public bool Equals(IUserDescriptor other)
            {
                if (other == null)
                {
                    return false;
                }

                if (UniqueId == other.UniqueId)
                {
                    return true;
                }

                return false;
            }

            public string UserFolderPath { get; }

            /// <summary>
            /// Returns null unless the folder exists, its last path segment parses as a GUID and it
            /// holds a settings file that can be queried. Example: a folder named Profiles fails
            /// the GUID parse and yields null before the settings file is checked.
            /// </summary>
            public static LocalUserDescriptor Factory(string userFolderPath)
            {
                IFileStore fileStore = CoreIoc.Provider.Resolve<IFileStore>();
                ISQLitePlatform sqlitePlatform = CoreIoc.Provider.Resolve<ISQLitePlatform>();

                if (!fileStore.FolderExists(userFolderPath))
                {
                    return null;
                }

                // Path.GetFileName returns an empty string for a path ending in a separator; that
                // fails TryParse, so such paths yield null.
                string folderName = Path.GetFileName(userFolderPath);
                if (!Guid.TryParse(folderName, out Guid parsedFolderGuid))
                {
                    return null;
                }

                string settingsFilePath = Path.Combine(userFolderPath, SettingsFileName);
                if (!fileStore.Exists(settingsFilePath))
                {
                    return null;
                }

                SQLiteConnection connection;
                string parsedFriendlyName;

                // Reads Name from the first row; a NULL Name gives a descriptor whose FriendlyName
                // is null.
                string sql = "SELECT Name FROM UserSettings LIMIT 1";
                try
                {
                    // A read-only open is tried first; any exception from opening or querying
                    // moves on to the read-write attempt.
                    connection = new SQLiteConnection(
                        sqlitePlatform,
                        settingsFilePath,
                        SQLiteOpenFlags.ReadOnly);
                    parsedFriendlyName = connection.ExecuteScalar<string>(sql);
                }
                catch (Exception)
                {
                    try
                    {
                        // Re-opening in read-write mode might work, so fall back if this fails.
                        connection = new SQLiteConnection(
                            sqlitePlatform,
                            settingsFilePath,
                            SQLiteOpenFlags.ReadWrite);

                        parsedFriendlyName = connection.ExecuteScalar<string>(sql);
                    }
                    catch (Exception)
                    {
                        // When both modes fail, the folder is not treated as a user.
                        return null;
                    }
                }

                // On success, the connection from whichever attempt worked is disposed before the
                // descriptor is built.
                connection?.Dispose();

                return new LocalUserDescriptor(userFolderPath, parsedFolderGuid, parsedFriendlyName);
            }
        }

        #endregion
    }
}
