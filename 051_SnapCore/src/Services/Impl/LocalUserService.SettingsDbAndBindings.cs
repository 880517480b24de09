#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using SQLite.Net.Interop;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.CommonAccessories;
using Briteza.GibbonGazeAccessories;
using Briteza.LanguageModel.Core;
using Briteza.Shared.Common;
using Briteza.Tts;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.EntityModel.PronunciationExceptions;
using Snap.Core.EventTracking;
using Snap.Core.EventTracking.UserEvents;
using Snap.Core.Ioc;
using Snap.Core.Logging;
using Snap.Core.Tts;

#endregion

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// This service is responsible for loading and managing user entities
    /// resides in the local database.
    /// </summary>
    public partial class LocalUserService : IUserService
    {
        #region Inner Types

        /// <summary>
        /// A connection owner of Sqlite connection
        /// </summary>
        private class LocalUserSettingsConnectionOwner : ConnectionOwner<SQLiteConnection>
        {
            /// <summary>
            /// Gets the path to the local DB.
            /// </summary>
            
            private readonly string _settingsPath;

            /// <summary>
            /// Initializes a new instance of the <see cref="LocalUserSettingsConnectionOwner"/> class.
            /// </summary>
            /// <param name="settingsPath">The settings path.</param>
            
            public LocalUserSettingsConnectionOwner(string settingsPath)
            {
                _settingsPath = settingsPath;
            }

            /// <summary>
            /// Creates a new SQLiteConnection.
            /// </summary>
            /// <returns></returns>
            protected override SQLiteConnection OpenConnection()
            {
                // Each call opens a new connection to the stored path, using the SQLite platform
                // resolved from the IoC provider at that moment.
                return new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), _settingsPath);
            }
        }

        /// <summary>
        /// A LocalUser instance migrator from verions 1.0 -> 1.1
        /// </summary>
        private class LocalUserDBMigrator_1_1 : IDBMigrator
        {
            /// <summary>
            /// Migrator from version 1_0...
            /// </summary>
            public Version InputVersion
            {
                get { return V1_0; }
            }

            /// <summary>
            /// Migrator to version 1_1...
            /// </summary>
            public Version OutputVersion
            {
                get { return V1_1; }
            }

            /// <summary>
            /// The logger
            /// </summary>
            private readonly ILogger<LocalUserDBMigrator_1_1> _logger = CoreIoc.Provider.Resolve<ILogger<LocalUserDBMigrator_1_1>>();

            /// <summary>
            /// Migrates the specified connection.
            /// </summary>
            /// <param name="connectionOwner">The connection.</param>
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Pronunciation exceptions are migrated first. Because their failures are
                // swallowed, the settings columns are added either way.
                MigratePronunciationExceptionsTable(connectionOwner);
                MigrateUserSettingsTable(connectionOwner);
            }

            /// <summary>
            /// Migrate PronunciationExceptions table
            /// </summary>
            /// <param name="connectionOwner"></param>
            private void MigratePronunciationExceptionsTable(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Any failure here, including reading installed voices, is logged and swallowed.
                // The user settings step still runs afterwards.
                try
                {
                    // IntPtr(-1) is SQLite's SQLITE_TRANSIENT destructor value, so SQLite copies
                    // each bound string before the bind returns. The -1 length passed with it
                    // means the text is read up to its terminator.
                    var negativePointer = new IntPtr(-1);

                    // Update the VoiceName field and remove mobile (C7BE-865)
                    connectionOwner.Execute(db =>
                    {
                        // Add Language column if it doesn't exist
                        AddColumnIfNotExists(connectionOwner, "PronunciationException", "Language", "varchar", null);

                        // Only Windows rows whose voice name contains " Mobile" are rewritten.
                        // Other rows are left untouched.
                        var toMigrate = db.Table<PronunciationException>().Where(e => e.OsName.Equals("Windows") && e.VoiceName.Contains(" Mobile")).ToList();

                        // With nothing to rename, no statement is prepared. The Language column
                        // has still been added above.
                        if (toMigrate.Count == 0)
                        {
                            return;
                        }

                        var sql = "Update PronunciationException SET VoiceName = ? where Id = ?";
                        // The statement is prepared once and reused for each row. Reset returns it
                        // to a runnable state before new values are bound.
                        var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, sql);

                        foreach (var toFix in toMigrate)
                        {
                            // Every occurrence of " Mobile" is removed, so "Voice Mobile" becomes
                            // "Voice".
                            var voiceName = toFix.VoiceName.Replace(" Mobile", string.Empty);

                            db.Platform.SQLiteApi.Reset(stmt);
                            db.Platform.SQLiteApi.BindText16(stmt, 1, voiceName, -1, negativePointer);
                            db.Platform.SQLiteApi.BindInt(stmt, 2, toFix.Id);
                            db.Platform.SQLiteApi.Step(stmt);
                        }

                        db.Platform.SQLiteApi.Finalize(stmt);
                    });

                    // Read installed voices from SpeechSdk
                    var installedVoicesTask = Task.Run(async () => await CoreIoc.Provider.Resolve<ISnapSas>().GetInstalledVoicesAsync(false, CancellationToken.None));

                    // Task.Run keeps the async call off the caller's synchronization context
                    // before this line blocks on it. GetResult rethrows the original exception,
                    // and the catch below then logs it.
                    var installedVoices = installedVoicesTask.GetAwaiter().GetResult();

                    // Get Language from TtsVoiceInfo
                    connectionOwner.Execute(db =>
                    {
                        // Every row is checked here, not only the renamed ones. This pass runs
                        // after the rename so that names with " Mobile" removed can match
                        // installed display names.
                        var toMigrate = db.Table<PronunciationException>().ToList();

                        var sql = "Update PronunciationException SET Language = ? where Id = ?";
                        var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, sql);

                        foreach (var exception in toMigrate)
                        {
                            // The engine id is compared ordinally and the display name by current
                            // culture, both ignoring case. Rows with no matching installed voice
                            // keep the Language value the column was added with.
                            var matchingVoice = installedVoices.FirstOrDefault(voice =>
                                string.Equals(exception.EngineUid, voice.EngineUid, StringComparison.OrdinalIgnoreCase) &&
                                string.Equals(exception.VoiceName, voice.DisplayName, StringComparison.CurrentCultureIgnoreCase));

                            if (matchingVoice != null)
                            {
                                db.Platform.SQLiteApi.Reset(stmt);
                                db.Platform.SQLiteApi.BindText16(stmt, 1, matchingVoice.Language, -1, negativePointer);
                                db.Platform.SQLiteApi.BindInt(stmt, 2, exception.Id);
                                db.Platform.SQLiteApi.Step(stmt);
                            }
                        }

                        db.Platform.SQLiteApi.Finalize(stmt);
                    });
                }
                catch (Exception ex)
                {
                    // Failing on 3rd-party software is not within our powers...
                    _logger.LogError(ex, "Failed to migrate pronunciation exceptions");
                }
            }

            /// <summary>
            /// Migrate UserSettings table
            /// </summary>
            /// <param name="connectionOwner"></param>
            private void MigrateUserSettingsTable(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                // Any failure is logged and rethrown, so the migration does not complete. Columns
                // added by earlier calls in this block stay in place.
                try
                {
                    connectionOwner.Execute(db =>
                    {
                        // Add TouchEnterDelayTime, TouchExitDelayTime, MyBrametoEmailAddress, MyBrametoPassword, SpeechOutputDeviceId, TouchExitFeedbackOutputDeviceId, MouseDwellFeedbackOutputDeviceId, ScanningFeedbackOutputDeviceId, 
                        // GazeSelectionFeedbackOutputDeviceId, SyncEnabledInUseMode column if it doesn't exist in UserSettings table
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchEnterDelayTime", "int", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchExitDelayTime", "int", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "MyBrametoEmailAddress", "varchar", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "MyBrametoPassword", "blob", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "SpeechOutputDeviceId", "varchar", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "TouchExitFeedbackOutputDeviceId", "varchar", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "MouseDwellFeedbackOutputDeviceId", "varchar", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "ScanningFeedbackOutputDeviceId", "varchar", null);
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "GazeSelectionFeedbackOutputDeviceId", "varchar", null);
                        // This is the only column added here with a non-null last argument (1).
                        // Every other column passes null.
                        AddColumnIfNotExists(connectionOwner, "UserSettings", "SyncEnabledInUseMode", "int", 1);
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to migrate user settings");
                    throw;
                }
            }
        }

        /// <summary>
        /// A LocalUser instance migrator from verions 1.1 -> 1.2
        /// </summary>
        private partial class LocalUserDBMigrator_1_2 : IDBMigrator
        {
            /// <summary>
            /// Migrator from version 1_1...
            /// </summary>
            public Version InputVersion
            {
                // This migrator takes V1_1 as input, which is the output of the 1.0 to 1.1
                // migrator, so the two apply in sequence.
                get { return V1_1; }
            }

            /// <summary>
            /// Migrator to version 1_2...
            /// </summary>
            public Version OutputVersion
            {
                get { return V1_2; }
            }

            /// <summary>
            /// Migrates the specified connection.
            /// </summary>
            /// <param name="connectionOwner">The connection.</param>
            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                connectionOwner.Execute(db =>
                {
                    // The table creation and all inserts run in one transaction, so a failure
                    // rolls every voice entry back. The speech entry above has no volume column,
                    // so it gets the literal 50 and a null access method. The four feedback
                    // entries carry their own volume column and access method.
                    db.RunInTransaction(() =>
                    {
                        // Create V12Voice table
                        db.CreateTable<V12Voice>();

                        // Move up the data in the old columns
                        CreateVoiceEntry(connectionOwner, "SpeechVoice", "SpeechVoiceRate", null);

                        CreateVoiceEntry(connectionOwner, "TouchExitFeedbackVoice", "TouchExitFeedbackVoiceRate", "TouchExitFeedbackVoiceVolume", AccessMethodType.TouchExit);
                        CreateVoiceEntry(connectionOwner, "ScanningFeedbackVoice", "ScanningFeedbackVoiceRate", "ScanningFeedbackVoiceVolume", AccessMethodType.Scanning);
                        CreateVoiceEntry(connectionOwner, "GazeSelectionFeedbackVoice", "GazeSelectionFeedbackVoiceRate", "GazeSelectionFeedbackVoiceVolume", AccessMethodType.GazeSelection);
                        CreateVoiceEntry(connectionOwner, "MouseDwellFeedbackVoice", "MouseDwellFeedbackVoiceRate", "MouseDwellFeedbackVoiceVolume", AccessMethodType.MouseDwell);
                    });

                    // This runs only after the transaction has committed. If the copy fails, the
                    // exception propagates past this line, so the old columns are never dropped
                    // while their data is still uncopied.
                    DropV11VoiceColumns(db);
                });
            }

            /// <summary>
            /// Create new entries in the V12Voice and move over the data from the obsolet columns
            /// </summary>
            /// <param name="connectionOwner"></param>
            /// <param name="voiceColumn"></param>
            /// <param name="rateColumn"></param>
            /// <param name="volumeColumn"></param>
            /// <param name="accessMethod"></param>
            private void CreateVoiceEntry(IConnectionOwner<SQLiteConnection> connectionOwner, string voiceColumn, string rateColumn, string volumeColumn, AccessMethodType? accessMethod = null)
            {
                connectionOwner.Execute(
                    db =>
                    {
                        // Column names cannot be bound as parameters, so they are spliced into the
                        // SQL text. The access method is written as its integer value, and the
                        // null or 50 literals go in directly. Rows with a null voice are skipped,
                        // so 3 settings rows with the voice set on 2 yield 2 V12Voice rows.
                        var execString = $"Insert into V12Voice (UserSettingsGuid, AccessMethodType, Voice, Rate, Volume) Select Guid as UserSettingsGuid, {(accessMethod is null ? "null" : ((int)accessMethod.Value).ToString())} as AccessMethod, {voiceColumn} as Voice, {rateColumn} as Rate, {volumeColumn ?? "50"} as Volume From UserSettings where {voiceColumn} is not null";
                        var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, execString);

                        db.Platform.SQLiteApi.Reset(stmt);
                        // One step runs the whole INSERT ... SELECT and copies every matching row
                        // at once.
                        db.Platform.SQLiteApi.Step(stmt);
                        db.Platform.SQLiteApi.Finalize(stmt);
                    });
            }
        }

        /// <summary>
        /// The local user derived class...
        /// Stores derived properties and acts as an owner and synchronization group for sqlite connections
        /// Makes operations on 'IUser' members thread-safe across multiple services
        /// </summary>
        /// <seealso cref="ILockable" />
        /// <seealso cref="IUser" />
        /// <seealso cref="IPageSetManagement" />
        /// <seealso cref="ICredentialsStore" />
        private partial class LocalUser : ConnectionOwner<SQLiteConnection>, IUser, IPageSetManagement, ICredentialsStore, ILanguageModelProvider, IPronunciationExceptionCollectionProvider, INotifyPropertyChanged
        {
            #region IUser Members

            /// <summary>
            /// Gets the visual timer model.
            /// </summary>
            /// <value>The visual timer model.</value>
            public VisualTimerModel VisualTimer
            {
                get => _visualTimer;
                private set
                {
                    // Equals also covers null on both sides, so setting an unchanged value raises
                    // no PropertyChanged.
                    if (Equals(_visualTimer, value))
                        return;
                    _visualTimer = value;
                    OnPropertyChanged();
                }
            }

            public ILanguageModel AtlasLibraryLanguageModel
            {
                get => _languageModel;
                set
                {
                    // As with VisualTimer, assigning the current model again raises no event.
                    if (Equals(_languageModel, value))
                        return;
                    _languageModel = value;
                    OnPropertyChanged();
                }
            }

            #endregion

            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises the <see cref="PropertyChanged"/> event for the given property.
            /// </summary>
            /// <param name="propertyName">Name of the property.</param>
            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                // CallerMemberName fills in the calling property's name, for example "VisualTimer"
                // when called from that setter.
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Raises the <see cref="PropertyChanged"/> event.
            /// </summary>
            /// <param name="eventArgs">The event arguments.</param>
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                PropertyChanged?.Invoke(this, eventArgs);
            }

            private static readonly string SyncPermissionsCacheFileName = "SyncPermissionsCache.db3";

            #region Constants

            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<LocalUser, UserSettings> UserSettingsBindingDescription = new SimpleOneWayBindingDescription<LocalUser, UserSettings>
            {
            {user => user.UserSettingsAccessMethodType, settings => settings.AccessMethodType}
            };


            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<ScanningAccessMethod, UserSettings> ScanSettingsBindingDescription = new SimpleOneWayBindingDescription<ScanningAccessMethod, UserSettings>
            {
            { am => am.AutoScanInterval, us => us.ScanningAutoscanMoveTime },
            { am => am.AutoScanAfterSelection, us => us.ScanningAutoscanAfterSelection },
            { am => am.AutoScanAfterPageChange, us => us.ScanningAutoscanAfterPageChange },
            { am => am.AutoScanAfterSpeaking, us => us.ScanningAutoscanAfterSpeaking },
            { am => am.AutoScanTransitionInterval, us => us.ScanningAutoscanTransTime },
            { am => am.AutoScanSpeakFullCue, us => us.ScanningAutoscanSpeakFullCue },
            { am => am.NumPasses, us => us.ScanningScanPasses },
            { am => am.ScanType, us => us.ScanningScanType },
            { am => am.Pattern, us => us.ScanningScanPattern },
            { am => am.ScanFromLastSelection, us => us.ScanningScanFromLastSelection },
            { am => am.SwitchHoldTime, us => us.ScanningHoldTime },
            { am => am.SwitchReleaseTime, us => us.ScanningReleaseTime },
            { am => am.OneSwitchPauseTime, us => us.ScanningOneSwitchPauseTime },
            { am => am.InverseInterval, us => us.ScanningInverseMoveTime },
            { am => am.InverseSpeakFullCue, us => us.ScanningInverseSpeakFullCue },
            { am => am.PostPassAction, us => us.ScanningScanPostPassAction },
            { am => am.UseAudioFeedback, us => us.ScanningUseFeedbackVoice },
            { am => am.GroupScan, us => us.ScanningGroupScan }
            };


            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<TouchEnterAccessMethod, UserSettings> TouchEnterSettingsBindingDescription = new SimpleOneWayBindingDescription<TouchEnterAccessMethod, UserSettings>
            {
            { am => am.HoldTime, us => us.TouchEnterHoldTime },
            { am => am.ReleaseTime, us => us.TouchEnterReleaseTime },
            { am => am.DelayTime, us => us.TouchEnterDelayTime },
            };


            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<TouchExitAccessMethod, UserSettings> TouchExitSettingsBindingDescription = new SimpleOneWayBindingDescription<TouchExitAccessMethod, UserSettings>
            {
            { am => am.HoldTime, us => us.TouchExitHoldTime },
            { am => am.ReleaseTime, us => us.TouchExitReleaseTime },
            { am => am.DelayTime, us => us.TouchExitDelayTime },
            { am => am.UseAudioFeedback, us => us.TouchExitUseFeedbackVoice },
            };


            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<AuditoryTouchAccessMethod, UserSettings> AuditoryTouchSettingsBindingDescription = new SimpleOneWayBindingDescription<AuditoryTouchAccessMethod, UserSettings>
            {
            { am => am.HoldTime, us => us.AuditoryTouchHoldTime },
            { am => am.ReleaseTime, us => us.AuditoryTouchReleaseTime },
            { am => am.DelayTime, us => us.AuditoryTouchDelayTime },
            { am => am.RequireTwoSelections, us => us.AuditoryTouchRequireTwoSelections },
            { am => am.UseBoundaryFeedbackSound, us => us.AuditoryTouchButtonBoundaryFeedbackSound},
            };


            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<MouseDwellAccessMethod, UserSettings> MouseDwellSettingsBindingDescription = new SimpleOneWayBindingDescription<MouseDwellAccessMethod, UserSettings>
            {
            { am => am.UseAudioFeedback, us => us.MouseDwellUseFeedbackVoice },
            { am => am.DwellTime, us => us.MouseDwellDwellTime },
            { am => am.SelectType, us => us.MouseDwellSelectType }
            };


            /// <summary>
            /// This is a good solution for properties which you want to mirror in 2 objects in a simple one way 'binding'
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<GazeSelectionAccessMethod, UserSettings> GazeSelectionSettingsBindingDescription = new SimpleOneWayBindingDescription<GazeSelectionAccessMethod, UserSettings>

            {
            { am => am.UseAudioFeedback, us => us.GazeSelectionUseFeedbackVoice },
            { am => am.PreventReselection, us => us.GazeSelectionPreventReselection },
            { am => am.SwitchPressDuration, us => us.GazeSelectionSwitchPressDuration },
            { am => am.SwitchRepeatDuration, us => us.GazeSelectionSwitchRepeatDuration },
            { am => am.DelayAfterPageChange, us => us.GazeSelectionDelayAfterPageChange },
            { am => am.DwellDuration, us => us.GazeSelectionDwellTime },
            { am => am.ActivationMethod, us => us.GazeSelectionActivationMethod }
            };

            #endregion

            #region Connection lock private class

            /// <summary>
            /// A class which enables locking multiple database connections in sync.
            /// </summary>
            /// <seealso cref="System.IDisposable" />
            private class ConnectionLock : IDisposable
            {
                private readonly List<IDisposable> _connectionLocks = new List<IDisposable>();

                /// <summary>
                /// Initializes a new instance of the <see cref="ConnectionLock"/> class.
                /// </summary>
                /// <param name="user">The user whose owned connections we would like to lock.</param>
                public ConnectionLock(LocalUser user)
                {
                    // Locks are taken in a fixed order: the user's own connection, then the page
                    // set, the offline events bag and the sync permissions cache. Optional ones
                    // are skipped when absent. Each handle is kept so that Dispose can release it.
                    _connectionLocks.Add(user.ExecuteClosed());

                    if (user.PageSet != null)
                    {
                        _connectionLocks.Add(user.PageSet.ExecuteClosed());
                    }

                    // Only a cloud event tracker owns an offline events bag. Any other tracker
                    // adds no lock.
                    if (user.EventTracker is CloudUserEventTracker cloudUserEventTracker)
                    {
                        _connectionLocks.Add(cloudUserEventTracker.OfflineEventsBag.ExecuteClosed());
                    }

                    // This is a direct cast. A null cache passes through and is skipped, but a
                    // non-null cache of any other type throws InvalidCastException.
                    var syncPermissionsCache = (SqliteSyncPermissionsCache)user.SyncPermissionsCache;
                    if (syncPermissionsCache != null)
                    {
                        _connectionLocks.Add(syncPermissionsCache.ExecuteClosed());
                    }
                }

                /// <summary>
                /// Disposes this instance.
                /// </summary>
                public void Dispose()
                {
                    // Our lock don't need to be determistic, but they do need to be released in reverse order...
                    _connectionLocks.Reverse();
                    // After the reverse, release runs opposite to acquisition: cache, bag, page
                    // set, then the user's connection last.
                    foreach (var connectionLock in _connectionLocks)
                    {
                        connectionLock.Dispose();
                    }
                    // Clearing the list makes a second Dispose do nothing.
                    _connectionLocks.Clear();
                }
            }

            #endregion
        }
    }
    #endregion
}
