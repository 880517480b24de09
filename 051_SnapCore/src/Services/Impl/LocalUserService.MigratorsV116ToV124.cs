/*
 * Upgrades the local user database one schema version at a time, from V1_16 through V1_25. Each
 * nested migrator implements IDBMigrator and names an InputVersion and an OutputVersion, and each
 * OutputVersion is the next class's InputVersion, so every step expects the database exactly as
 * the step before left it. Migrate receives an IConnectionOwner and runs its SQL through that
 * owner's Execute callback. Some steps add columns with AddColumnIfNotExists from the statically
 * imported Migration class, some overwrite one value in every UserSettings row, and one rebuilds
 * the Voice table inside a transaction.
 */
using System;
using System.Data;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.Device;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Ioc;
using Snap.Core.Logging;
using Snap.Core.Services.Impl;
using SQLite.Net;
using IDevice = Briteza.Device.IDevice;


namespace Snap.Core.Services.Impl
{
	public partial class LocalUserService : IUserService, INotifyPropertyChanged
	{
#region InnerClasses

        partial class LocalUserDBMigrator_1_16 : IDBMigrator
        {
            /// <summary>
            /// SQLite.Net maps each public property of this class to a column of the UserSettings
            /// table, so the class fixes the row shape at this point in the schema. It has no
            /// GazeSelectionPreventReselection or GazeCalibration columns, because the V1_17 and
            /// V1_19 steps below set or add those. The snapshot should keep this shape; adding a
            /// property here changes the columns that SQLite.Net maps for the V1_16 step.
            /// </summary>
            [SQLite.Net.Attributes.Table("UserSettings")]
            private class UserSettingsFromV115ForV116
            {
                /// <summary>
                /// SQLite assigns the key on insert, and the private setter leaves only the mapper
                /// able to fill it from a row.
                /// </summary>
                [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
                public int Id { get; private set; }

                public string Version { get; set; }
                /// <summary>
                /// With a private setter, the timestamp comes only from the stored row and cannot
                /// be assigned by outside code.
                /// </summary>
                public DateTime Timestamp { get; private set; }
                public string Name { get; set; }

                public Guid PageSetGuid { get; set; }

#region MessageWindow
                public bool SymbolateMessageWindow { get; set; }
                public bool HighlightMessageWindow { get; set; }
                public bool SymbolatePredictorButtons { get; set; }
                public bool SpeakOnInsertToMessageWindow { get; set; }
                public bool SpeechInterruptsSpeech { get; set; }
                public bool ClearMessageWindowOnInsertAfterSpeaking { get; set; }
                public bool SpeakCharacters { get; set; }
#endregion

                /// <summary>
                /// SQLite.Net stores enum properties such as this one as integer columns by
                /// default, so the integers written by later UPDATE statements must match the
                /// enum's numeric values.
                /// </summary>
                public AccessMethodType AccessMethodType { get; set; }

                public NavigationType TouchNavigationType { get; set; }
                public bool TouchSelectionFeedbackSound { get; set; }

#region EnterFeedback
                public int TouchEnterHoldTime { get; set; }
                public int TouchEnterReleaseTime { get; set; }
                public int TouchEnterDelayTime { get; set; }
                public bool TouchEnterSelectionFeedbackSound { get; set; }
                public AccessMethodHighlightType TouchEnterHighlightType { get; set; }
                public BritezaColor TouchEnterHighlightColor { get; set; }
                public AccessMethodHighlightThickness TouchEnterHighlightThickness { get; set; }
#endregion

#region ExitFeedback
                public int TouchExitHoldTime { get; set; }
                public int TouchExitReleaseTime { get; set; }
                public int TouchExitDelayTime { get; set; }
                public bool TouchExitSelectionFeedbackSound { get; set; }
                public AccessMethodHighlightType TouchExitHighlightType { get; set; }
                public BritezaColor TouchExitHighlightColor { get; set; }
                public AccessMethodHighlightThickness TouchExitHighlightThickness { get; set; }
                public bool TouchExitUseFeedbackVoice { get; set; }
#endregion

#region AutoScan
                public ScanType ScanningScanType { get; set; }
                public SwitchHotKey ScanningSwitch1Input { get; set; }
                public SwitchHotKey ScanningSwitch2Input { get; set; }
                public int ScanningAutoscanMoveTime { get; set; }
                public int ScanningAutoscanTransTime { get; set; }
                public bool ScanningAutoscanAfterSelection { get; set; }
                public bool ScanningAutoscanAfterPageChange { get; set; }
                public bool ScanningAutoscanAfterSpeaking { get; set; }
                public bool ScanningAutoscanSpeakFullCue { get; set; }
                public ScanPattern ScanningScanPattern { get; set; }
                public ScanPasses ScanningScanPasses { get; set; }
                public ScanPostPassAction ScanningScanPostPassAction { get; set; }
                public bool ScanningGroupScan { get; set; }
                public bool ScanningScanFromLastSelection { get; set; }
                public bool ScanningScanTopBar { get; set; }
                public bool ScanningScanBlankButtons { get; set; }
                public AccessMethodHighlightType ScanningHighlightType { get; set; }
                public BritezaColor ScanningHighlightColor { get; set; }
                public AccessMethodHighlightThickness ScanningHighlightThickness { get; set; }
                public int ScanningHoldTime { get; set; }
                public int ScanningReleaseTime { get; set; }
                public int ScanningOneSwitchPauseTime { get; set; }
                public bool ScanningUseFeedbackVoice { get; set; }
                public bool ScanningPauseAccessMethodButtonEnabled { get; set; }

                public int ScanningInverseMoveTime { get; set; }
                public bool ScanningInverseSpeakFullCue { get; set; }
                public bool ScanningZoom { get; set; }
                public bool ScanningSelectionFeedbackSound { get; set; }
#endregion

                public bool AutomorphGrammarButtonsEnabled { get; set; }
                public bool FormContractionsEnabled { get; set; }

#region MouseDwell
                public bool MouseDwellUseFeedbackVoice { get; set; }
                public AccessMethodHighlightType MouseDwellHighlightType { get; set; }
                public BritezaColor MouseDwellHighlightColor { get; set; }
                public AccessMethodHighlightThickness MouseDwellHighlightThickness { get; set; }
                public int MouseDwellDwellTime { get; set; }
                public MouseDwellSelectType MouseDwellSelectType { get; set; }
                public SwitchHotKey MouseDwellSwitchInput { get; set; }
                public bool MouseDwellPauseAccessMethodButtonEnabled { get; set; }
                public bool MouseDwellSelectionFeedbackSound { get; set; }
#endregion

                /// <summary>
                /// Serialized collections are kept as plain strings, so the column holds text and
                /// the structure is rebuilt when the value is read.
                /// </summary>
                public string SerializedFilterTags { get; set; }

                public string SerializedSymbolLibraryOrder { get; set; }

                public bool UseButtonNavigation { get; set; }
                public int LanguageLevel { get; set; }

#region SafeSearch
                public bool SafeSearch { get; set; }
#endregion

                public string MyTbdEmailAddress { get; set; }
                /// <summary>
                /// A byte array maps to a blob column instead of text.
                /// </summary>
                public byte[] MyTbdPassword { get; set; }

#region OutputDevices
                public string SpeechOutputDeviceId { get; set; }
                public string TouchExitFeedbackOutputDeviceId { get; set; }
                public string MouseDwellFeedbackOutputDeviceId { get; set; }
                public string ScanningFeedbackOutputDeviceId { get; set; }
#endregion

#region SyncInUseMode
                public bool SyncEnabledInUseMode { get; set; }
#endregion

                public SwitchHotKey GazeSelectionSwitchInput { get; set; }
                public bool GazeSelectionUseFeedbackVoice { get; set; }
                public string GazeSelectionFeedbackOutputDeviceId { get; set; }
                public int GazeSelectionDwellTime { get; set; }
                public int GazeSelectionMaxBlinkTime { get; set; }
                public int GazeSelectionMinBlinkTime { get; set; }
                public int GazeSelectionSwitchRepeatDuration { get; set; }
                public int GazeSelectionSwitchPressDuration { get; set; }
                public BritezaColor GazeSelectionFeedbackColor { get; set; }
                /// <summary>
                /// The only double in the snapshot maps to a floating-point column, which is why
                /// the V1_21 step passes the matching legacy radius as a parameter rather than as
                /// text.
                /// </summary>
                public double GazeSelectionFeedbackRadius { get; set; }
                public AccessMethodHighlightType GazeSelectionHighlightType { get; set; }
                public AccessMethodHighlightThickness GazeSelectionHighlightThickness { get; set; }
                public GazeSelectionActivationMethod GazeSelectionActivationMethod { get; set; }
                public DwellFeedbackType GazeSelectionDwellFeedbackType { get; set; }
                public StaticFeedbackType GazeSelectionStaticFeedbackType { get; set; }
                public bool GazeSelectionTrackGazePosition { get; set; }
                public bool GazeSelectionUseTechUwpInteractionLib { get; set; }
                public int GazeSelectionDelayAfterPageChange { get; set; }
                public bool GazeSelectionPauseAccessMethodButtonEnabled { get; set; }
                public bool GazeSelectionSelectionFeedbackSound { get; set; }

#region DataTracking
                public bool TrackButtonUsage { get; set; }
#endregion

#region ShowDataTracking
                public bool ShowButtonUsageCounts { get; set; }

                public bool ShowButtonModelingUsageCounts { get; set; }

                public bool ShowTopBarDataTrackingButton { get; set; }
#endregion

                public string PreferredAccessItDeviceId { get; set; }

                public bool LightbulbButtonEnabledInUseMode { get; set; }

                public AtlasPlayerMenuButtonDock AtlasPlayerMenuButtonDock { get; set; }

                public string CommandPickerFavoritesCmdHandlers { get; set; }

                public bool AlwaysShowMessageWindowCaret { get; set; }
            }
        }

	    //
	    // Set the GazeSelectionPreventReselection flag to enabled for all users
	    //
        class LocalUserDBMigrator_1_17 : IDBMigrator
	    {
	        /// <summary>
	        /// The step applies to a database at V1_16 and leaves it at V1_17, so it must run after
	        /// the V1_16 step and before V1_18.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_16;
	        public Version OutputVersion => LocalUserService.V1_17;

	        public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
	        {
	            // The UPDATE has no WHERE clause, so every user row gets 1, the integer SQLite
	            // uses for true, and any earlier value of the flag is overwritten.
	            connectionOwner.Execute(db => db.Execute(string.Format("UPDATE UserSettings SET GazeSelectionPreventReselection = 1")));
	        }
	    }

        //
        // Set the GazeSelection highlight option to None if on Windows PC
        //
        class LocalUserDBMigrator_1_18 : IDBMigrator
        {
            /// <summary>
            /// The step chains V1_17 to V1_18 and may leave data untouched, as the condition below
            /// shows.
            /// </summary>
            public Version InputVersion => LocalUserService.V1_17;
            public Version OutputVersion => LocalUserService.V1_18;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // The update runs only when an IDevice can be resolved and it reports Windows. If
                // no device is registered, or the system is not Windows, Migrate returns without
                // changing any row and raises no error. When it does run, every row's highlight
                // type is set, not just one user's.
                if (CoreIoc.Provider.TryResolve(out IDevice device) && device.GetInfo().OperatingSystem == Briteza.Device.OperatingSystem.Windows)
                {
                    // 0 = no highlight
                    connectionOwner.Execute(db => db.Execute(string.Format("UPDATE UserSettings SET GazeSelectionHighlightType = 0")));
                }
            }
        }

	    //
	    // Add fields to support calibration settings
	    //
	    class LocalUserDBMigrator_1_19 : IDBMigrator
	    {
	        /// <summary>
	        /// The step chains V1_18 to V1_19 and only adds columns, so existing values stay as
	        /// they are.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_18;
	        public Version OutputVersion => LocalUserService.V1_19;

	        public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
	        {
	            // Each call passes the table, the column name, the SQL type and a value. All four
	            // calibration settings use type int, so the randomize and step-through switches
	            // are stored as integers, in the same way SQLite represents booleans.
	            AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeCalibrationNumberOfPoints", "int", 2);
	            AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeCalibrationEyeToTrack", "int", 0);
	            AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeCalibrationRandomize", "int", 0);
	            AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeCalibrationStepthrough", "int", 0);
	        }
	    }

        //
        // MQA GazeSelectionSwitchInput = ...
        //
	    class LocalUserDBMigrator_1_20 : IDBMigrator
        {
            /// <summary>
            /// This step chains V1_19 to V1_20. Its Migrate runs no SQL, so passing through it
            /// changes no data.
            /// </summary>
            public Version InputVersion => LocalUserService.V1_19;
            public Version OutputVersion => LocalUserService.V1_20;

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
            }
        }

        //
        // Migrate from v1 Eye Control settings to the new Gaze Selection settings, and enable Gaze Selection as the current access method
        //
	    class LocalUserDBMigrator_1_21 : IDBMigrator
	    {
	        /// <summary>
	        /// The step chains V1_20 to V1_21 and copies settings from an outside legacy source
	        /// into every UserSettings row.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_20;
	        public Version OutputVersion => LocalUserService.V1_21;

	        public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
	        {
	            // Nothing is written unless an IEyeControlWrapper is registered and it returns
	            // non-null legacy settings. In either other case the database is left as the V1_20
	            // step produced it.
	            if (CoreIoc.Provider.TryResolve(out IEyeControlWrapper eyeControl))
	            {
	                var legacySettings = eyeControl.GetLegacySettings();
	                if (legacySettings != null)
	                {
                        MigrateLegacyEyeControlSettings(connectionOwner, legacySettings);
	                }
                }
	        }

	        /// <summary>
	        /// Each setting is written by its own UPDATE through its own Execute call, and none of
	        /// them has a WHERE clause, so every user row receives the same legacy values.
	        /// </summary>
	        private void MigrateLegacyEyeControlSettings(IConnectionOwner<SQLiteConnection> connectionOwner, LegacyEyeControlSettings legacySettings)
	        {
	            // The numeric values are placed straight into the SQL text by string
	            // interpolation, so each must format as a plain integer literal.
	            connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionDwellTime = {legacySettings.DwellTime}"));
	            connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionMinBlinkTime = {legacySettings.MinBlinkTime}"));
	            connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionMaxBlinkTime = {legacySettings.MaxBlinkTime}"));
	            connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionSwitchPressDuration = {legacySettings.SwitchPressDuration}"));
	            connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionSwitchRepeatDuration = {legacySettings.SwitchRepeatDuration}"));
	            connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionFeedbackColor = {legacySettings.FeedbackColorArgb}"));
	            // The radius is bound as a ? parameter, so SQLite.Net passes the value itself.
	            // Interpolation would instead format a fractional number with the current
	            // culture's decimal separator.
	            connectionOwner.Execute(db => db.Execute("UPDATE UserSettings SET GazeSelectionFeedbackRadius = ?", legacySettings.FeedbackRadius));

	            // When the legacy value is absent, the column keeps whatever it already holds,
	            // such as the 1 written by the V1_17 step.
	            if (legacySettings.PreventReselection.HasValue)
	            {
                    // The bool becomes 1 or 0 because SQLite stores booleans as integers.
                    var preventReselection = legacySettings.PreventReselection.Value ? 1 : 0;
                    connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionPreventReselection = {preventReselection}"));
                }

                // The legacy value is cast to int and matched by its raw code. Codes -1 and 0
                // carry over unchanged, while 1 and 2 both become 1, so a legacy 2 is stored as 1.
                // Any other code keeps the starting value of -1.
                int activationMethod = -1;
                switch ((int)legacySettings.ActivationMethod)
                {
                    case -1:
                        activationMethod = -1;
                        break;
                    case 0:
                        activationMethod = 0;
                        break;
                    case 1:
                        activationMethod = 1;
                        break;
                    case 2:
                        activationMethod = 1;
                        break;
                }
                connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionActivationMethod = {activationMethod}"));

                // Each legacy member is turned into an explicit integer: Invalid gives -1,
                // ShrinkingDot 0, Clock 1 and Invisible 2. The stored number therefore comes from
                // this table, not from the enum's own numeric values, and any member not listed
                // stays at -1.
                int dwellFeedbackType = -1;
                switch (legacySettings.DwellFeedbackType)
                {
                    case DwellFeedbackType.Invalid:
                        dwellFeedbackType = -1;
                        break;
                    case DwellFeedbackType.ShrinkingDot:
                        dwellFeedbackType = 0;
                        break;
                    case DwellFeedbackType.Clock:
                        dwellFeedbackType = 1;
                        break;
                    case DwellFeedbackType.Invisible:
                        dwellFeedbackType = 2;
                        break;
                }
                connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionDwellFeedbackType = {dwellFeedbackType}"));

                // The same approach is used here: Invalid gives -1, Invisible 0 and PulsatingDot
                // 1, and any other member leaves -1.
                int staticFeedbackType = -1;
                switch (legacySettings.StaticFeedbackType)
                {
                    case StaticFeedbackType.Invalid:
                        staticFeedbackType = -1;
                        break;
                    case StaticFeedbackType.Invisible:
                        staticFeedbackType = 0;
                        break;
                    case StaticFeedbackType.PulsatingDot:
                        staticFeedbackType = 1;
                        break;
                }
                connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionStaticFeedbackType = {staticFeedbackType}"));

                // The switch input is written only when the legacy settings name a key. Without
                // one, the existing GazeSelectionSwitchInput value is kept.
                if (legacySettings.SwitchKey.HasValue)
                {
                    // Enter is the fallback, so any key that no case below assigns is stored as
                    // SwitchHotKey.Enter. For example, ConsoleKey.D3 becomes SwitchHotKey.Three,
                    // while ConsoleKey.F5 becomes Enter.
                    int switchInput = (int)SwitchHotKey.Enter;
                    switch (legacySettings.SwitchKey.Value)
                    {
                        case ConsoleKey.UpArrow:
                            switchInput = (int)SwitchHotKey.UpArrow;
                            break;
                        case ConsoleKey.DownArrow:
                            switchInput = (int)SwitchHotKey.DownArrow;
                            break;
                        case ConsoleKey.LeftArrow:
                            switchInput = (int)SwitchHotKey.LeftArrow;
                            break;
                        case ConsoleKey.RightArrow:
                            switchInput = (int)SwitchHotKey.RightArrow;
                            break;
                        case ConsoleKey.Tab:
                            switchInput = (int)SwitchHotKey.Tab;
                            break;
                        case ConsoleKey.Spacebar:
                            switchInput = (int)SwitchHotKey.Space;
                            break;
                        case ConsoleKey.Enter:
                            switchInput = (int)SwitchHotKey.Enter;
                            break;
                        case ConsoleKey.D0:
                            switchInput = (int)SwitchHotKey.Zero;
                            break;
                        case ConsoleKey.D1:
                            switchInput = (int)SwitchHotKey.One;
                            break;
                        case ConsoleKey.D2:
                            switchInput = (int)SwitchHotKey.Two;
                            break;
                        case ConsoleKey.D3:
                            switchInput = (int)SwitchHotKey.Three;
                            break;
                        case ConsoleKey.D4:
                            switchInput = (int)SwitchHotKey.Four;
                            break;
                        case ConsoleKey.D5:
                            switchInput = (int)SwitchHotKey.Five;
                            break;
                        case ConsoleKey.D6:
                            switchInput = (int)SwitchHotKey.Six;
                            break;
                        case ConsoleKey.D7:
                            switchInput = (int)SwitchHotKey.Seven;
                            break;
                        case ConsoleKey.D8:
                            switchInput = (int)SwitchHotKey.Eight;
                            break;
                        case ConsoleKey.D9:
                            switchInput = (int)SwitchHotKey.Nine;
                            break;
                        // These keys have cases that assign nothing, so PageUp through Help all
                        // fall back to Enter, the same as keys with no case at all.
                        case ConsoleKey.PageUp:
                            break;
                        case ConsoleKey.PageDown:
                            break;
                        case ConsoleKey.End:
                            break;
                        case ConsoleKey.Home:
                            break;
                        case ConsoleKey.Select:
                            break;
                        case ConsoleKey.Print:
                            break;
                        case ConsoleKey.Execute:
                            break;
                        case ConsoleKey.PrintScreen:
                            break;
                        case ConsoleKey.Insert:
                            break;
                        case ConsoleKey.Delete:
                            break;
                        case ConsoleKey.Help:
                            break;
                    }

                    // The chosen SwitchHotKey is stored as its integer value, which the enum
                    // mapping expects when the column is read back.
                    connectionOwner.Execute(db => db.Execute($"UPDATE UserSettings SET GazeSelectionSwitchInput = {switchInput}"));
                }
            }
        }

        //
        // Add column for storing a serialized collection of SecuredCredentials for each user
        //
        class LocalUserDBMigrator_1_22 : IDBMigrator
	    {
	        /// <summary>
	        /// The step chains V1_21 to V1_22 and adds a single text column to UserSettings.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_21;
	        public Version OutputVersion => LocalUserService.V1_22;

	        public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
	        {
	            // The column is declared varchar and given a null value, so rows that existed
	            // before this step start with no stored credentials.
	            AddColumnIfNotExists(connectionOwner, "UserSettings", "SerializedSecuredCredentials", "varchar", null);
	        }
	    }

	    //
	    // Update Voice schema, change AccessMethod to be of type int (was type varchar), create SerializedVoiceInfo column (new)
	    // This is necessary to support the Voice Store, but will also improve performance of UserDB when looking up a voice by AccessMethod
	    //
	    class LocalUserDBMigrator_1_23 : IDBMigrator
	    {
	        /// <summary>
	        /// The step chains V1_22 to V1_23 and replaces the Voice table, because SQLite cannot
	        /// change a column's type in place.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_22;
	        public Version OutputVersion => LocalUserService.V1_23;

            // NOTE: This has to be done manually because of some Impossible Constraint (TM) in the SQLite database
	        public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
	        {
	            // All of the work runs inside one connection callback. SQLite ignores a change to
	            // foreign-key enforcement made inside a transaction, so enforcement is turned off
	            // before RunInTransaction and turned back on after it. Without this, renaming and
	            // dropping the table could run under foreign-key checks.
	            connectionOwner.Execute(db =>
	            {
	                db.SetForeignKeysEnabled(false);
	                db.RunInTransaction(() =>
	                {
	                    // This is the SELECT list read from Voice_old. There is no explicit CAST:
	                    // the old varchar AccessMethod text becomes an integer through the INTEGER
	                    // affinity of the new column, and Info feeds SerializedVoiceInfo by
	                    // position. Each entry carries its own trailing comma, so the combined
	                    // text reads as one comma-separated list.
	                    string casts = new []
	                    {
	                        "Language,",
	                        "AccessMethod,",
	                        "Rate,",
	                        "Volume,",
	                        "Info"
                        }.Combine("\n");

                        // The new definition changes AccessMethod to integer and replaces Info
                        // with SerializedVoiceInfo. Id stays an autoincrement primary key.
                        string createTableRequest = new[]
                        {
	                        "CREATE TABLE Voice(",
	                        "Id integer primary key autoincrement not null,",
	                        "Language varchar,",
	                        "AccessMethod integer,",
	                        "Rate float,",
	                        "Volume float,",
	                        "SerializedVoiceInfo varchar)"
                        }.Combine("\n");

                        // The insert column list must match the SELECT list entry for entry. Id is
                        // left out, so the new table assigns the ids of the copied rows.
                        string columnNames = new[]
                        {
	                        "Language,",
	                        "AccessMethod,",
	                        "Rate,",
	                        "Volume,",
	                        "SerializedVoiceInfo"
                        }.Combine("\n");

	                    // The order matters. The rename frees the name Voice for the new table,
	                    // the copy reads from the renamed table, and the drop comes last, after
	                    // the data has been moved. Because all four statements run in one
	                    // RunInTransaction, an exception in any of them rolls back the whole
	                    // rebuild.
	                    db.Execute("ALTER TABLE Voice RENAME TO Voice_old");
	                    db.Execute(createTableRequest);
	                    // As an example, an old row with AccessMethod '2' and Info 'x' becomes a
	                    // new row with AccessMethod stored as the integer 2 and
	                    // SerializedVoiceInfo 'x'.
	                    db.Execute($"INSERT INTO Voice({columnNames}) SELECT {casts} FROM Voice_old");
	                    db.Execute("DROP TABLE Voice_old");
                    });
	                db.SetForeignKeysEnabled(true);
	            });
	        }
	    }

	    //
	    // Add pitch to Voice table to support Store
	    //
	    class LocalUserDBMigrator_1_24 : IDBMigrator
	    {
	        /// <summary>
	        /// The step chains V1_23 to V1_24. It has to follow the Voice rebuild, because it
	        /// extends the rebuilt table.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_23;
	        public Version OutputVersion => LocalUserService.V1_24;

	        public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
	        {
	            // Pitch is added as a float column with a null value, so voices stored before this
	            // step have no pitch.
	            AddColumnIfNotExists(connectionOwner, "Voice", "Pitch", "float", null);
	        }
	    }

	    //
	    // Save Atlas audio cache as blob instead of physical files on disk
	    //
	    partial class LocalUserDBMigrator_1_25 : IDBMigrator
	    {
	        /// <summary>
	        /// This part of the partial class sets only the version pair, which places the step
	        /// after the V1_24 Pitch column step.
	        /// </summary>
	        public Version InputVersion => LocalUserService.V1_24;
	        public Version OutputVersion => LocalUserService.V1_25;
	    }
#endregion
    }
}
