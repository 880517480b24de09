/*
 * Holds the step-by-step schema migrators for the local user settings SQLite database. From
 * LocalUserDBMigrator_1_3 onward, each migrator implements IDBMigrator with an InputVersion and
 * OutputVersion, and each step starts at the version where the previous one ended, running from
 * V1_2 to V1_16. Most steps only hand a table name, column name, SQL type and default value to
 * AddColumnIfNotExists for the UserSettings table. Two methods reshape the table instead. They
 * rename UserSettings to UserSettings_old, create a fresh UserSettings from a mapped class, copy
 * every column that class declares except Id, and drop the old table, all in one transaction with
 * foreign keys switched off around it. The nested V12 classes hold the table shapes these rebuilds
 * copy into.
 */
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Briteza.Access;
using BasicAccess = Briteza.Access.BasicAccess;
using Briteza.Tts;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Tts;

namespace Snap.Core.Services.Impl
{
    public partial class LocalUserService : IUserService, INotifyPropertyChanged
    {

        // Specific user settings migrators
        private partial class LocalUserDBMigrator_1_2 : IDBMigrator
        {
            /// <summary>
            /// Used only for preserving the old serialized values (Briteza.Tts.TtsVoiceInfo) so they can be
            /// transitioned to the new serialized values (MicrosoftNeural.VoiceInfo).
            /// </summary>
            private class TtsVoiceInfoSerializable : TtsVoiceInfo, ISerializable<String>
            {
                /// <summary>
                /// The three constructors (empty, from stored text, and from an existing
                /// TtsVoiceInfo) each pass their argument straight to the matching TtsVoiceInfo
                /// constructor and add no state of their own.
                /// </summary>
                public TtsVoiceInfoSerializable() { }
                public TtsVoiceInfoSerializable(String data) : base(data) { }
                public TtsVoiceInfoSerializable(TtsVoiceInfo voiceInfo) : base(voiceInfo) { }

                /// <summary>
                /// Produces the String form by calling ToString. Together with the String
                /// constructor above, it forms the two halves of ISerializable&lt;String&gt;.
                /// </summary>
                public string Serialize()
                {
                    return ToString();
                }

                /// <summary>
                /// Equality accepts any TtsVoiceInfo, not only this subclass. A null argument or
                /// any other type gives false, and otherwise the answer comes from IsBinaryEqual on
                /// the two infos.
                /// </summary>
                public override bool Equals(Object obj)
                {
                    TtsVoiceInfo that = obj as TtsVoiceInfo;
                    return that != null && this.IsBinaryEqual(that);
                }

                /// <summary>
                /// Hashing is left entirely to TtsVoiceInfo; only Equals is overridden here.
                /// </summary>
                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }

            }

            /// <summary>
            /// Used only for preserving details about the multiple voice columns in the old user settings db table.
            /// </summary>
            private static class VoiceColumnInfo
            {
                // Get the voice infos

                public static TtsVoiceInfoSerializable SpeechVoice { get; }

                public static TtsVoiceInfoSerializable TouchExitFeedbackVoice { get; }

                public static TtsVoiceInfoSerializable ScanningFeedbackVoice { get; }

                public static TtsVoiceInfoSerializable GazeSelectionFeedbackVoice { get; }

                public static TtsVoiceInfoSerializable MouseDwellFeedbackVoice { get; }

                // Get the voice rates

                public static float SpeechVoiceRate { get; }

                public static float TouchExitFeedbackVoiceRate { get; }

                public static float ScanningFeedbackVoiceRate { get; }

                public static float GazeSelectionFeedbackVoiceRate { get; }

                public static float MouseDwellFeedbackVoiceRate { get; }

                // Get the voice volumes (only for some access methods)

                public static float TouchExitFeedbackVoiceVolume { get; }

                public static float ScanningFeedbackVoiceVolume { get; }

                public static float GazeSelectionFeedbackVoiceVolume { get; }

                public static float MouseDwellFeedbackVoiceVolume { get; }
            }

            #region User Settings Table Columns

            /// <summary>
            /// Used only for preserving details about the user settings database table, which
            /// must be customized while we are converting the DB to have a Voice table.
            /// </summary>
            [Table("UserSettings")]
            private class V12UserSettings
            {
                /// <summary>
                /// Id is never part of the copied column list, because GetV12UserSettingsColumns
                /// filters it out. Rows inserted into the rebuilt table therefore get their keys
                /// from SQLite's autoincrement.
                /// </summary>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                /// <summary>
                /// Every property from here down, apart from Id, joins the column list that is
                /// copied out of UserSettings_old. Each one must therefore already exist as a
                /// column in the old table, or the INSERT ... SELECT fails and the transaction
                /// rolls back.
                /// </summary>
                public string Version { get; set; }
                public DateTime Timestamp { get; set; }

                public string Name { get; set; }

                public Guid PageSetGuid { get; set; }
                public bool SymbolateMessageWindow { get; set; }
                public bool SymbolatePredictorButtons { get; set; }
                public bool SpeakOnInsertToMessageWindow { get; set; }
                public bool SpeechInterruptsSpeech { get; set; }
                public bool SpeakCharacters { get; set; }
                public AccessMethodType AccessMethodType { get; set; }

                // Touch Access Method

                public NavigationType TouchNavigationType { get; set; }
                public int TouchEnterHoldTime { get; set; }
                public int TouchEnterReleaseTime { get; set; }
                public int TouchEnterDelayTime { get; set; }
                public AccessMethodHighlightType TouchEnterHighlightType { get; set; }
                public BritezaColor TouchEnterHighlightColor { get; set; }

                public int TouchExitHoldTime { get; set; }
                public int TouchExitReleaseTime { get; set; }
                public int TouchExitDelayTime { get; set; }
                public AccessMethodHighlightType TouchExitHighlightType { get; set; }
                public BritezaColor TouchExitHighlightColor { get; set; }
                public bool TouchExitUseFeedbackVoice { get; set; }

                // Scanning Access Method

                // Copied from BasicAccessSettings
                public BasicAccess.ScanType ScanningScanType { get; set; }
                public SwitchHotKey ScanningSwitch1Input { get; set; }
                public SwitchHotKey ScanningSwitch2Input { get; set; }
                public int ScanningAutoscanMoveTime { get; set; }
                public int ScanningAutoscanTransTime { get; set; }
                public bool ScanningAutoscanAfterSelection { get; set; }
                public bool ScanningAutoscanAfterPageChange { get; set; }
                public bool ScanningAutoscanAfterSpeaking { get; set; }
                public BasicAccess.ScanPattern ScanningScanPattern { get; set; }
                public BasicAccess.ScanPasses ScanningScanPasses { get; set; }
                public BasicAccess.ScanPostPassAction ScanningScanPostPassAction { get; set; }
                public bool ScanningGroupScan { get; set; }
                public bool ScanningScanFromLastSelection { get; set; }
                public bool ScanningScanTopBar { get; set; }
                public bool ScanningScanBlankButtons { get; set; }
                public AccessMethodHighlightType ScanningHighlightType { get; set; }
                public BritezaColor ScanningHighlightColor { get; set; }
                public int ScanningHoldTime { get; set; }
                public bool ScanningUseFeedbackVoice { get; set; }

                // Gaze Selection Access Method

                public bool AutomorphGrammarButtonsEnabled { get; set; }
                public bool FormContractionsEnabled { get; set; }
                public SwitchHotKey GazeSelectionSwitchInput { get; set; }
                public bool GazeSelectionUseFeedbackVoice { get; set; }

                // Mouse Dwell Selection Access Method

                public bool MouseDwellUseFeedbackVoice { get; set; }
                public AccessMethodHighlightType MouseDwellHighlightType { get; set; }
                public BritezaColor MouseDwellHighlightColor { get; set; }
                public int MouseDwellDwellTime { get; set; }
                public BasicAccess.MouseDwellSelectType MouseDwellSelectType { get; set; }
                public SwitchHotKey MouseDwellSwitchInput { get; set; }

                // Search Settings

                public string SerializedFilterTags { get; set; }
                public string SerializedSymbolLibraryOrder { get; set; }

                // Driving Mode Settings
                public bool UseButtonNavigation { get; set; }

                // Language Aide settings
                public int LanguageLevel { get; set; }

                // Controls safe search bing images
                public bool SafeSearch { get; set; }

                // Settings for my brameto
                public string MyBrametoEmailAddress { get; set; }
                public byte[] MyBrametoPassword { get; set; }
                public string SpeechOutputDeviceId { get; set; }
                public string TouchExitFeedbackOutputDeviceId { get; set; }
                public string MouseDwellFeedbackOutputDeviceId { get; set; }
                public string ScanningFeedbackOutputDeviceId { get; set; }
                public string GazeSelectionFeedbackOutputDeviceId { get; set; }
                public bool SyncEnabledInUseMode { get; set; }

            }

            [Table("Voice")]
            private class V12Voice
            {
                /// <summary>
                /// The setter is private, so code outside this class cannot assign a key.
                /// </summary>
                [PrimaryKey, AutoIncrement]
                public int Id { get; private set; }

                // The voice language
                public string Language { get; set; }

                // Which access method this voice is used for
                public AccessMethodType? AccessMethod { get; set; }

                // The speech rate
                public float? Rate { get; set; }

                // The speech volume (if available for this access method)
                public float? Volume { get; set; }

                /// <summary>
                /// Info uses the TtsVoiceInfoSerializable type, which carries its own String form
                /// through Serialize and the String constructor. Rate, Volume and AccessMethod
                /// above are nullable, so their columns can hold NULL, for example a Volume for an
                /// access method with no volume setting.
                /// </summary>
                public TtsVoiceInfoSerializable Info { get; set; }
            }

            #endregion

            /// <summary>
            /// Rebuilds UserSettings in the V12UserSettings shape. Any column of the old table that
            /// V12UserSettings does not declare, such as the voice columns, is left behind when
            /// UserSettings_old is dropped.
            /// </summary>
            private void DropV11VoiceColumns(SQLiteConnection db)
            {
                // We can do this inside of a transaction, which ensures that we're not left in a weird state
                // if something happens.  Also, the SetForeignKeysEnabled(false) is critical, or else the RENAME...
                // statement will also change all foreign keys referencing the old table as well.  Setting
                // foreign keys enabled is a harmless no-op if they are not applicable, as in an in-memory db, but should
                // be recommended behavior when actually modifying the table layout anyway.

                // recreate the UserSettings table without the voice columns
                String columns = GetV12UserSettingsColumns();
                db.SetForeignKeysEnabled(false);
                db.RunInTransaction(() =>
                {
                    // Step one of four. The rename frees the name UserSettings for the new table
                    // while the old rows stay readable under UserSettings_old.
                    db.Execute("ALTER TABLE UserSettings RENAME TO UserSettings_old");
                    // The new table's columns come from the properties and attributes of
                    // V12UserSettings, including the autoincrement primary key on Id.
                    db.CreateTable<V12UserSettings>();
                    // The same columns string fills both lists, so the Nth inserted column always
                    // takes the Nth selected one whatever order reflection returned. For example,
                    // 'Version, Timestamp, Name' yields INSERT INTO UserSettings(Version,
                    // Timestamp, Name) SELECT Version, Timestamp, Name FROM UserSettings_old.
                    db.Execute("INSERT INTO UserSettings(" + columns + ") SELECT " + columns + " FROM UserSettings_old");
                    // Dropping the old table last discards every unlisted column. Because all four
                    // statements share one transaction, a failure in any of them rolls back and
                    // leaves the original UserSettings in place.
                    db.Execute("DROP TABLE UserSettings_old");
                });
                // Foreign key enforcement comes back only after the rebuild transaction has
                // returned.
                db.SetForeignKeysEnabled(true);
            }

            /// <summary>
            /// Hand-crafted so that the output is in the same order as the default creation, so that
            /// the table definition is the same either way.  For now this is only necessary for the
            /// in-memory DB tests.  Probably the simplest and most reliable way to keep this up to date
            /// is to paste the output from 
            /// (typeof(UserSettings) as ITableInfo).SqlEscapeQuery((typeof(UserSettings) as ITableInfo).InsertQueryFormat)
            /// </summary>
            private string GetV12UserSettingsColumns()
            {
                // None of this works on Android.  We need to use the GetRuntimeProperties version
                // because GetProperties() doesn't work.
                var ourProperties = typeof(V12UserSettings).GetRuntimeProperties();
                // Keeps every property except Id and those marked with SQLite.Net's
                // IgnoreAttribute, which have no column. The list thus matches the columns
                // CreateTable makes for V12UserSettings, minus the key.
                var columnProperties = new List<System.Reflection.PropertyInfo>(ourProperties.Where(
                                        o => (o.Name != "Id" && o.GetCustomAttribute(typeof(IgnoreAttribute)) == null)));
                var columns = "";
                // Every name but the last gets a trailing ', ' here, and the last is appended
                // bare. For example, Name, PageSetGuid and SafeSearch become 'Name, PageSetGuid,
                // SafeSearch'.
                for (int i = 0; i < columnProperties.Count - 1; i++)
                {
                    columns += columnProperties[i].Name + ", ";
                }
                // This reads index Count - 1 without a check, so at least one column property is
                // required; V12UserSettings declares many.
                columns += columnProperties[columnProperties.Count - 1].Name;

                // The string is used twice by the caller, once as the insert list and once as the
                // select list.
                return columns;
            }

        }


        // Specific user settings migrators
        private class LocalUserDBMigrator_1_3 : IDBMigrator
        {

            /// <summary>
            /// Moves V1_2 to V1_3. The classes below follow the same pattern, each taking the
            /// previous OutputVersion as its InputVersion, up to V1_16.
            /// </summary>
            public Version InputVersion => V1_2;
            public Version OutputVersion => V1_3;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Each call targets UserSettings and passes the column name, its SQL type and a
                // default value, here 0 on an int column.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ClearMessageWindowOnInsertAfterSpeaking", "int", 0);

                // Default values come from GazeSelectAccessMethod.SettingsEntities.cs
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionDwellTime", "int", 1000);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionMaxBlinkTime", "int", 4000);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionMinBlinkTime", "int", 800);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionSwitchRepeatDuration", "int", 250);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionSwitchPressDuration", "int", 0);
                // The literal 0xFF0D51D8 is larger than int.MaxValue, so C# gives it the type uint
                // rather than int.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionFeedbackColor", "int", 0xFF0D51D8);
                // A float column with the whole-number default 30.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionFeedbackRadius", "float", 30);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionHighlightType", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionActivationMethod", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionDwellFeedbackType", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionStaticFeedbackType", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionTrackGazePosition", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionUseTechUwpInteractionLib", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionDelayAfterPageChange", "int", 0);
            }
        }

        private class LocalUserDBMigrator_1_4 : IDBMigrator
        {
            public Version InputVersion => V1_3;
            public Version OutputVersion => V1_4;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // A single int column with default 1 is the whole of this step.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "HighlightMessageWindow", "int", 1);
            }
        }

        private class LocalUserDBMigrator_1_5 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_4;
            public Version OutputVersion => LocalUserService.V1_5;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // All four usage-tracking columns are int with default 0.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TrackButtonUsage", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ShowButtonUsageCounts", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ShowButtonModelingUsageCounts", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ShowTopBarDataTrackingButton", "int", 0);
            }
        }

        private class LocalUserDBMigrator_1_6 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_5;
            public Version OutputVersion => LocalUserService.V1_6;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Unlike most flags in these steps, all three pause-button columns default to 1.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningPauseAccessMethodButtonEnabled", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "MouseDwellPauseAccessMethodButtonEnabled", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionPauseAccessMethodButtonEnabled", "int", 1);
            }
        }

        private class LocalUserDBMigrator_1_7 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_6;
            public Version OutputVersion => LocalUserService.V1_7;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // A varchar column whose default argument is null rather than an empty string.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "PreferredAccessItDeviceId", "varchar", null);
            }
        }

        private class LocalUserDBMigrator_1_8 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_7;
            public Version OutputVersion => LocalUserService.V1_8;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // The thickness columns default to 1. The sound, cue, release-time and zoom
                // columns default to 0, and ScanningOneSwitchPauseTime and ScanningInverseMoveTime
                // default to 1000.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchExitHighlightThickness", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchEnterHighlightThickness", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningHighlightThickness", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "MouseDwellHighlightThickness", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionHighlightThickness", "int", 1);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchSelectionFeedbackSound", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchEnterSelectionFeedbackSound", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchExitSelectionFeedbackSound", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningSelectionFeedbackSound", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "MouseDwellSelectionFeedbackSound", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionSelectionFeedbackSound", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningAutoscanSpeakFullCue", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningReleaseTime", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningOneSwitchPauseTime", "int", 1000);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningInverseMoveTime", "int", 1000);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningInverseSpeakFullCue", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningZoom", "int", 0);
            }
        }

        private class LocalUserDBMigrator_1_9 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_8;
            public Version OutputVersion => LocalUserService.V1_9;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // ScanningGroupScan is also a property of V12UserSettings; this step passes it
                // again with type int and default 0.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningGroupScan", "int", 0);
            }
        }

        private class LocalUserDBMigrator_1_10 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_9;
            public Version OutputVersion => LocalUserService.V1_10;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Default 1 on an int column.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "LightbulbButtonEnabledInUseMode", "int", 1);
            }
        }

        private class LocalUserDBMigrator_1_11 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_10;
            public Version OutputVersion => LocalUserService.V1_11;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Default 2 on an int column.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "AtlasPlayerMenuButtonDock", "int", 2);
            }
        }

        private class LocalUserDBMigrator_1_12 : IDBMigrator
        {
            /// <summary>
            /// JSON text with $type and $values entries, passed verbatim as the default for the
            /// varchar column added below.
            /// </summary>
            private static string DefaultCommandPickerFavoritesCmdHandlers = "{\"$type\":\"1\",\"$values\":[{\"$type\":\"2\"},{\"$type\":\"3\"},{\"$type\":\"4\"},{\"$type\":\"5\"},{\"$type\":\"54\"},{\"$type\":\"8\"},{\"$type\":\"9\"},{\"$type\":\"31\"}]}";

            public Version InputVersion => LocalUserService.V1_11;
            public Version OutputVersion => LocalUserService.V1_12;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // A varchar column whose default is the whole text of the field above.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "CommandPickerFavoritesCmdHandlers", "varchar", DefaultCommandPickerFavoritesCmdHandlers);
            }
        }

        private class LocalUserDBMigrator_1_13 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_12;
            public Version OutputVersion => LocalUserService.V1_13;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Default 1 on an int column.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "AlwaysShowMessageWindowCaret", "int", 1);
            }
        }

        private class LocalUserDBMigrator_1_14 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_13;
            public Version OutputVersion => LocalUserService.V1_14;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Guid.NewGuid runs each time Migrate is called, so the default is a freshly
                // generated GUID string for this database rather than one fixed value shared by
                // every database.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "SegmentAnonymousId", "varchar", Guid.NewGuid().ToString());
            }
        }

        private class LocalUserDBMigrator_1_15 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_14;
            public Version OutputVersion => LocalUserService.V1_15;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Defaults to String.Empty, unlike the null default that LocalUserDBMigrator_1_7
                // passes for PreferredAccessItDeviceId.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "SegmentUserId", "varchar", String.Empty);
            }
        }

        private partial class LocalUserDBMigrator_1_16 : IDBMigrator
        {
            public Version InputVersion => LocalUserService.V1_15;
            public Version OutputVersion => LocalUserService.V1_16;

            /// <summary>
            /// The rebuild runs first, through the connection owner. The three new columns are then
            /// added to the rebuilt UserSettings table.
            /// </summary>
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Remove previous version of segment's columns to avoid possible duplication caused by incorrect (insecure) SegmentUserId implementation
                connectionOwner.Execute((db) =>
                {
                    // connectionOwner.Execute hands the lambda the SQLiteConnection that the
                    // rebuild statements run on.
                    DropV115SegmentColumns(db);
                });
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionPreventReselection", "int", 0);
                AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionOffscreenPause", "int", 0);
                // Added after the rebuild, with String.Empty as the default argument.
                AddColumnIfNotExists(connectionOwner, "UserSettings", "SegmentUniqueUserId", "varchar", String.Empty);
            }

            /// <summary>
            /// Follows the same rename, create, copy and drop sequence as DropV11VoiceColumns. Here
            /// the new table comes from UserSettingsFromV115ForV116, so any old column that type
            /// does not declare is discarded with UserSettings_old.
            /// </summary>
            private void DropV115SegmentColumns(SQLiteConnection db)
            {
                // We can do this inside of a transaction, which ensures that we're not left in a weird state
                // if something happens.  Also, the SetForeignKeysEnabled(false) is critical, or else the RENAME...
                // statement will also change all foreign keys referencing the old table as well.  Setting
                // foreign keys enabled is a harmless no-op if they are not applicable, as in an in-memory db, but should
                // be recommended behavior when actually modifying the table layout anyway.

                // recreate the UserSettings table without the old segment columns
                String columns = GetV116UserSettingsColumns();
                // Foreign keys are off before the rename, so references from other tables are not
                // rewritten to point at UserSettings_old.
                db.SetForeignKeysEnabled(false);
                db.RunInTransaction(() =>
                {
                    db.Execute("ALTER TABLE UserSettings RENAME TO UserSettings_old");
                    // The rebuilt table's shape, including its key, comes from
                    // UserSettingsFromV115ForV116.
                    db.CreateTable<UserSettingsFromV115ForV116>();
                    // One columns string serves as both the insert list and the select list, so
                    // column positions always line up.
                    db.Execute("INSERT INTO UserSettings(" + columns + ") SELECT " + columns + " FROM UserSettings_old");
                    db.Execute("DROP TABLE UserSettings_old");
                });
                // Re-enabled only after the transaction has returned.
                db.SetForeignKeysEnabled(true);
            }

            /// <summary>
            /// Applies the same filtering and ', ' joining as GetV12UserSettingsColumns, but to
            /// UserSettingsFromV115ForV116. It reads index Count - 1 unconditionally, so that type
            /// needs at least one property besides Id.
            /// </summary>
            private string GetV116UserSettingsColumns()
            {
                var ourProperties = typeof(UserSettingsFromV115ForV116).GetRuntimeProperties();
                var columnProperties = new List<System.Reflection.PropertyInfo>(ourProperties.Where(
                                        o => (o.Name != "Id" && o.GetCustomAttribute(typeof(IgnoreAttribute)) == null)));
                var columns = "";
                for (int i = 0; i < columnProperties.Count - 1; i++)
                {
                    columns += columnProperties[i].Name + ", ";
                }
                columns += columnProperties[columnProperties.Count - 1].Name;
                return columns;
            }
        }
    }
}
