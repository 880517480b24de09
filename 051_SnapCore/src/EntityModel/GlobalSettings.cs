/*
 * Loads, migrates and saves the application-wide settings, which live as one row in a SQLite file
 * in the user data folder, with a companion Breadcrumbs row in the same file. Factory is the entry
 * point. If the file exists, MigrateDBToLatest first walks OrderedMigrators forward from the
 * version stored in the row; if there is no file, or migration throws, Factory creates fresh
 * tables and saves a default row. Factory then reads both rows back into a new instance. Later
 * Save and Remove calls reach that file through OpenConnection, which depends on _dbFilePath
 * having been set by Factory. Each persisted property raises PropertyChanged only when its value
 * really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.IO;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Services;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace Snap.Core.EntityModel
{
	public class GlobalSettings : ConnectionOwner<SQLiteConnection>, IGlobalSettings, INotifyPropertyChanged
	{
		/// <summary>
		/// The Lazy defers resolving the logger from the container until the first log call, so
		/// loading this type does not require the container to be ready.
		/// </summary>
		private static readonly Lazy<ILogger> _logger = new Lazy<ILogger>(
			() => CoreIoc.Provider.Resolve<ILogger<GlobalSettings>>());
		private static ILogger Logger => _logger.Value;

		/// <summary>
		/// Combined with the user data folder in Factory and migrator 1.20. Both the migration and
		/// the create path use this one name, so they always agree on which file they touch.
		/// </summary>
		private static readonly string SettingsFileName = "GlobalSettings.ssf";

		/// <summary>
		/// V0_0 is what MigrateDBToLatest uses for a database whose Version column is missing,
		/// unreadable or below 1.0. The constants form a chain: each migrator takes one value as
		/// InputVersion and the next as OutputVersion.
		/// </summary>
		private static readonly Version V0_0 = new Version("0.0");
		private static readonly Version V1_0 = new Version("1.0");    // Snap 4.2 - added Version column
		private static readonly Version V1_1 = new Version("1.1");    // Snap 4.3 - added EditorLanguage columm
		private static readonly Version V1_2 = new Version("1.2");    // Snap 5.0 - added UserPin passcode columns
		private static readonly Version V1_3 = new Version("1.3");    // Snap 5.2 - Added PasscodeForDataTracking
		private static readonly Version V1_4 = new Version("1.4");    // Snap 4.4 - added UseSecondaryDisplay, SecondaryDisplayMode, AnalyticsEnabled
		private static readonly Version V1_5 = new Version("1.5");    // Snap 5.x - add Breadcrumbs
		private static readonly Version V1_6 = new Version("1.6");    // Snap 5.x - add UseSecondaryDisplay, SecondaryDisplayMode
		private static readonly Version V1_7 = new Version("1.7");    // Snap 5.x - add LastReviewPromptUtc to Breadcrumbs 
		private static readonly Version V1_8 = new Version("1.8");    // Snap 5.x - add UsePhoenixDesktopAccess, AdaptiveVolumeButtonsEnabled 
		private static readonly Version V1_9 = new Version("1.9");    // Snap 5.x - add Passcode lightbulb 
		private static readonly Version V1_10 = new Version("1.10");    // Snap 8.1 - add search filter settings
		private static readonly Version V1_11 = new Version("1.11");    // Snap 8.1 - add analytics.id settings
		private static readonly Version V1_12 = new Version("1.12");    // Snap 8.3 - add royalty-services.id settings
		private static readonly Version V1_13 = new Version("1.13");    // Snap 8.3 - add custom skin, hair, and color serializers
		private static readonly Version V1_14 = new Version("1.14");    // Snap 9.0 - set up columns for implementation of custom symbols
		private static readonly Version V1_15 = new Version("1.15");    // Snap 9.0 - remove symbol search settings
		private static readonly Version V1_16 = new Version("1.16");    // Snap 9.0 - drop columns
		private static readonly Version V1_17 = new Version("1.17");    // Add passcode for TopBarNavigation
		private static readonly Version V1_18 = new Version("1.18");    // Snap 9.0.4 - drop the FootclutchCompatibilityEnabled column
		private static readonly Version V1_19 = new Version("1.19");    // Snap 9.0.4 - delete the RoyaltyState file
		/// <summary>
		/// The last link of the chain comes from the shared settings-version constant.
		/// MigrateDBToLatest treats a database as current only when its version equals this value,
		/// and new files are stamped with it, so the final migrator's OutputVersion must be this
		/// field.
		/// </summary>
		private static readonly Version V1_20 = SnapVersions.GlobalSettingsVersion;    // Snap 10 - Reverting the removal of the ssf for royalty SessionId

		/// <summary>
		/// For DB migrations - WATCH THE ORDERING!!! Migrators must be in strictly increasing order.
		/// </summary>
		private static readonly List<ITransactMigrator> OrderedMigrators = new List<ITransactMigrator>
			{
			new GlobalSettingsDBMigrator_0_0(),
			new GlobalSettingsDBMigrator_1_1(),
			new GlobalSettingsDBMigrator_1_2(),
			new GlobalSettingsDBMigrator_1_3(),
			new GlobalSettingsDBMigrator_1_4(),
			new GlobalSettingsDBMigrator_1_5(),
			new GlobalSettingsDBMigrator_1_6(),
			new GlobalSettingsDBMigrator_1_7(),
			new GlobalSettingsDBMigrator_1_8(),
			new GlobalSettingsDBMigrator_1_9(),
			new GlobalSettingsDBMigrator_1_10(),
			new GlobalSettingsDBMigrator_1_11(),
			new GlobalSettingsDBMigrator_1_12(),
			new GlobalSettingsDBMigrator_1_13(),
			new GlobalSettingsDBMigrator_1_14(),
			new GlobalSettingsDBMigrator_1_15(), 
			new GlobalSettingsDBMigrator_1_16(),
			new GlobalSettingsDBMigrator_1_17(),
			new GlobalSettingsDBMigrator_1_18(),
			new GlobalSettingsDBMigrator_1_19(),
			new GlobalSettingsDBMigrator_1_20(),
		};

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so each setter below calls this
		/// with no argument. The null-conditional invoke does nothing when there are no
		/// subscribers.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// SQLite.Net fills an AutoIncrement key back into the object after Insert. Save and Remove
		/// use Id == 0 to mean the row has not been stored yet.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id
		{
			get { return _id; }
			// The setter is private. Only the ORM, when it inserts or reads rows, and Remove, when
			// it resets the key, change Id.
			private set
			{
				if (_id == value)
					return;
				_id = value;
				OnPropertyChanged();
			}
		}
		private int _id;
		private string _dbFilePath;

		public bool AnalyticsEnabled
		{
			get { return _analyticsEnabled; }
			set
			{
				if (_analyticsEnabled == value) return;
				_analyticsEnabled = value;
				OnPropertyChanged();
			}
		}
		private bool _analyticsEnabled;

		/// <summary>
		/// Holds the schema version as text, for example "1.4". MigrateDBToLatest reads this column
		/// with raw SQL and parses it with System.Version. New files get the current version string
		/// in Factory.
		/// </summary>
		public string Version
		{
			get { return _version; }
			set
			{
				// string.Equals treats two nulls as equal, so setting null over null raises no
				// event. The other string setters follow the same pattern.
				if (string.Equals(_version, value)) return;
				_version = value;
				OnPropertyChanged();
			}
		}

		private string _version;

		/// <summary>
		/// Set by PersistCurrentUser from the user's descriptor id and stored as a varchar(36)
		/// column, as the table definition in migrator 1.16 shows.
		/// </summary>
		public Guid CurrentUserId
		{
			get { return _currentUserId; }
			set
			{
				if (_currentUserId == value) return;
				_currentUserId = value;
				OnPropertyChanged();
			}
		}
		private Guid _currentUserId;

		public bool PasscodeEnabled
		{
			get { return _passcodeEnabled; }
			set
			{
				if (_passcodeEnabled == value) return;
				_passcodeEnabled = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeEnabled;

		public int Passcode
		{
			get { return _passcode; }
			set
			{
				if (_passcode == value) return;
				_passcode = value;
				OnPropertyChanged();
			}
		}
		private int _passcode;

		public bool AudioCueEditorCollapsed
		{
			get { return _audioCueEditorCollapsed; }
			set
			{
				if (_audioCueEditorCollapsed == value) return;
				_audioCueEditorCollapsed = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// True here is the starting value for a newly created settings row. Rows read from an
		/// existing file overwrite it with the stored value. The same holds for the other fields
		/// below that start as true.
		/// </summary>
		private bool _audioCueEditorCollapsed = true;

		public bool GlobalVisbilityChangeEnabled
		{
			get { return _globalVisbilityChangeEnabled; }
			set
			{
				if (_globalVisbilityChangeEnabled == value) return;
				_globalVisbilityChangeEnabled = value;
				OnPropertyChanged();
			}
		}
		private bool _globalVisbilityChangeEnabled = true;

		public bool WindowsFullScreenModeEnabled
		{
			get { return _windowsFullScreenModeEnabled; }
			set
			{
				if (_windowsFullScreenModeEnabled == value) return;
				_windowsFullScreenModeEnabled = value;
				OnPropertyChanged();
			}
		}
		private bool _windowsFullScreenModeEnabled = true;


		public string EditorLanguage
		{
			get { return _editorLanguage; }
			set
			{
				if (string.Equals(_editorLanguage, value)) return;
				_editorLanguage = value;
				OnPropertyChanged();
			}
		}
		private string _editorLanguage;


		public bool PasscodeForEditing
		{
			get { return _passcodeForEditing; }
			set
			{
				if (_passcodeForEditing == value) return;
				_passcodeForEditing = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeForEditing;

		public bool PasscodeForSync
		{
			get { return _passcodeForSync; }
			set
			{
				if (_passcodeForSync == value) return;
				_passcodeForSync = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeForSync;

		public bool PasscodeForSearch
		{
			get { return _passcodeForSearch; }
			set
			{
				if (_passcodeForSearch == value) return;
				_passcodeForSearch = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeForSearch;

		public bool PasscodeForDataTracking
		{
			get { return _passcodeForDataTracking; }
			set
			{
				if (_passcodeForDataTracking == value) return;
				_passcodeForDataTracking = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeForDataTracking;

		public bool PasscodeForLightbulb
		{
			get { return _passcodeForLightbulb; }
			set
			{
				if (_passcodeForLightbulb == value) return;
				_passcodeForLightbulb = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeForLightbulb;

		public bool PasscodeForTopBarNavigation
		{
			get { return _passcodeForTopBarNavigation; }
			set
			{
				if (_passcodeForTopBarNavigation == value) return;
				_passcodeForTopBarNavigation = value;
				OnPropertyChanged();
			}
		}
		private bool _passcodeForTopBarNavigation;

		public bool UseSecondaryDisplay
		{
			get { return _useSecondaryDisplay; }
			set
			{
				if (_useSecondaryDisplay == value) return;
				_useSecondaryDisplay = value;
				OnPropertyChanged();
			}
		}
		private bool _useSecondaryDisplay = true;

		/// <summary>
		/// The backing field's name does not match the property. The column still takes the
		/// property's name, SecondaryDisplayMode, which is the name migrators 1.4, 1.6 and 1.16
		/// use.
		/// </summary>
		public SecondaryDisplayMode SecondaryDisplayMode
		{
			get { return _useSecondaryDisplay1; }
			set
			{
				if (_useSecondaryDisplay1 == value) return;
				_useSecondaryDisplay1 = value;
				OnPropertyChanged();
			}
		}

		private SecondaryDisplayMode _useSecondaryDisplay1;

		/// <summary>
		/// Stored as an integer column. Migrator 1.16 adds it with 0 just before rebuilding the
		/// table.
		/// </summary>
		public SecondaryDisplayIndicatorStyle SecondaryDisplayIndicatorStyle
		{
			get { return _secondaryDisplayIndicatorStyle; }
			set
			{
				if (_secondaryDisplayIndicatorStyle == value) return;
				_secondaryDisplayIndicatorStyle = value;
				OnPropertyChanged();
			}
		}

		private SecondaryDisplayIndicatorStyle _secondaryDisplayIndicatorStyle;

		public bool AdaptiveVolumeButtonsEnabled
		{
			get { return _adaptiveVolumeButtonsEnabled; }
			set
			{
				if (_adaptiveVolumeButtonsEnabled == value) return;
				_adaptiveVolumeButtonsEnabled = value;
				OnPropertyChanged();
			}
		}
		private bool _adaptiveVolumeButtonsEnabled = true;

		public string SerializedCustomColors
		{
			get { return _serializedCustomColors; }
			set
			{
				if (string.Equals(_serializedCustomColors, value)) return;
				_serializedCustomColors = value;
				OnPropertyChanged();
			}
		}

		private string _serializedCustomColors;
		
		public string SerializedCustomSkinColors
		{
			get { return _serializedCustomSkinColors; }
			set
			{
				if (string.Equals(_serializedCustomSkinColors, value)) return;
				_serializedCustomSkinColors = value;
				OnPropertyChanged();
			}
		}

		private string _serializedCustomSkinColors;
		
		public string SerializedCustomHairColors
		{
			get { return _serializedCustomHairColors; }
			set
			{
				if (string.Equals(_serializedCustomHairColors, value)) return;
				_serializedCustomHairColors = value;
				OnPropertyChanged();
			}
		}

		private string _serializedCustomHairColors;
		
		public string SerializedSymbolReplacementColors
		{
			get { return _serializedSymbolReplacementColors; }
			set
			{
				if (string.Equals(_serializedSymbolReplacementColors, value)) return;
				_serializedSymbolReplacementColors = value;
				OnPropertyChanged();
			}
		}

		private string _serializedSymbolReplacementColors;


		/// <summary>
		/// Returns false as soon as any write affects zero rows. Breadcrumbs is written only after
		/// the settings row succeeds. The bSaveChildren argument is not read; Breadcrumbs is saved
		/// whenever it is non-null.
		/// </summary>
		public bool Save(bool bSaveChildren = true)
		{
			// An Id of 0 means the row was never inserted. After Insert, the ORM assigns the new
			// key, so the next Save takes the Update branch.
			if (this.Id == 0)
			{
				if (Execute(db => db.Insert(this)) == 0)
					return false;
			}
			else
			{
				if (Execute(db => db.Update(this)) == 0)
					return false;
			}

			// Breadcrumbs is marked Ignore, so it is not part of this row. It lives in its own
			// table and follows the same insert-or-update rule based on its own Id.
			if (this.Breadcrumbs != null)
			{
				if (this.Breadcrumbs.Id == 0)
				{
					if(Execute(db => db.Insert(this.Breadcrumbs)) == 0)
						return false;
				}
				else
				{
					if(Execute(db => db.Update(this.Breadcrumbs)) == 0)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only deletes the settings row, not the Breadcrumbs row. Calling it on a row that was
		/// never stored succeeds without touching the database.
		/// </summary>
		public bool Remove()
		{
			if (this.Id != 0)
			{
				if (Execute(db => db.Delete(this)) == 0)
					return false;
			}

			// Resetting Id means a later Save inserts a new row instead of updating one that no
			// longer exists.
			this.Id = 0;
			return true;
		}

		/// <summary>
		/// Ignore keeps these object properties out of the table schema. PowerUser is loaded by its
		/// own factory, and Breadcrumbs is read and written separately by Factory and Save.
		/// </summary>
		[Ignore]
		public PowerUserSettings PowerUser
		{
			get { return _powerUser; }
			private set
			{
				if (Equals(_powerUser, value)) return;
				_powerUser = value;
				OnPropertyChanged();
			}
		}
		private PowerUserSettings _powerUser;

		[Ignore]
		public Breadcrumbs Breadcrumbs
		{
			get { return _breadcrumbs; }
			private set
			{
				if (Equals(_breadcrumbs, value)) return;
				_breadcrumbs = value;
				OnPropertyChanged();
			}
		}
		private Breadcrumbs _breadcrumbs;



		/// <summary>
		/// A null user is ignored, and the Save result is discarded, so callers get no signal if
		/// the write fails.
		/// </summary>
		public void PersistCurrentUser([CanBeNull] IUser user)
		{
			if (null == user)
				return;

			// Stash on singleton
			this.CurrentUserId = user.Descriptor.UniqueId;
			Save();
		}

		/// <summary>
		/// Returns an instance whose Breadcrumbs, PowerUser and file path are set, ready for Save.
		/// If migration fails, the file is deleted and rebuilt with defaults, so all stored
		/// settings are lost in that case rather than left half-migrated.
		/// </summary>
		public static GlobalSettings Factory()
		{
			var appPath = CoreIoc.Provider.Resolve<IAppPaths>();
			string dbFile = Path.Combine(appPath.UserDataDir, SettingsFileName);
			var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
			// The existence check and the folder creation go through the container's file store.
			// The delete on failure below uses System.IO.File directly.
			var fileExists = fileStore.Exists(dbFile);
			if (fileExists)
			{
				try
				{
					// Any exception is caught, including MigrateDBToLatest's own throws for an
					// unknown version or an incomplete chain.
					MigrateDBToLatest(dbFile);
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "GlobalSettings db migration failed; will delete and create new");
					File.Delete(dbFile);
					// Clearing the flag sends control into the create branch below, so a deleted
					// file is always replaced before it is read.
					fileExists = false;
				}
			}

			if (!fileExists)
			{
				fileStore.EnsureFolderExists(appPath.UserDataDir);
				// This instance exists only to create the tables and save one default row. The
				// using block disposes it, and the object returned to the caller is read back from
				// the file afterwards.
				using (var globalSettings = new GlobalSettings())
				{
					// Must be set before Execute, because OpenConnection builds its connection
					// from this path.
					globalSettings._dbFilePath = dbFile;
					globalSettings.Execute(db =>
					{
						// These two tables are the only ones Factory reads, and the row saved
						// below gives the First calls on each table something to return.
						db.CreateTable<GlobalSettings>();
						db.CreateTable<Breadcrumbs>();
					});

					// set up the breadcrumbs
					globalSettings.Breadcrumbs = new Breadcrumbs();

					// Populate the version
					globalSettings.Version = SnapVersions.GlobalSettingsVersion.ToString();

					// Immediately save the default to avoid precondition issues
					globalSettings.Save();
				}
			}

			GlobalSettings retVal = null;

			// Open connection to the database and store whatever we loaded
			using (var db = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), dbFile))
			{
				// First requires at least one row. Both the create branch and migrator 1.5 ensure
				// a row exists. The object comes from the ORM, so its Id holds the stored key and
				// the next Save updates that row.
				retVal = db.Table<GlobalSettings>().First();
				// Only the first row of each table is used, which keeps the settings a single row
				// in practice.
				retVal.Breadcrumbs = db.Table<Breadcrumbs>().First();
				// The ORM does not set this field, so it is set by hand; without it,
				// OpenConnection would have no path for later Save or Remove calls.
				retVal._dbFilePath = dbFile;
			}

			retVal.PowerUser = PowerUserSettings.Factory();

			return retVal;
		}

		/// <summary>
		/// Called through the ConnectionOwner base, presumably for each Execute. Every connection
		/// points at the file Factory chose.
		/// </summary>
		protected override SQLiteConnection OpenConnection()
		{
			return new SQLiteConnection(
				CoreIoc.Provider.Resolve<ISQLitePlatform>(), _dbFilePath);
		}

		/// <summary>
		/// Reads the stored version, finds the migrator whose InputVersion equals it, and runs that
		/// migrator and every later one in list order, writing each OutputVersion back to the row.
		/// Example: a stored "1.3" matches migrator 1_4 at index 4, so steps 1_4 through 1_20 run
		/// and the row ends at the final version. Comparisons use System.Version, so "1.10" sorts
		/// after "1.9".
		/// </summary>
		private static void MigrateDBToLatest(string dbFile)
		{
			using (var db = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(),
				dbFile))
			{
				Version currentVersion = null;

				try
				{
					// Files older than 1.0 have no Version column, so this query throws. That is
					// caught and treated the same as an unparsable value.
					var ret = db.ExecuteScalar<string>("SELECT Version FROM GlobalSettings");
					if (!System.Version.TryParse(ret, out currentVersion))
					{
						Logger.LogWarning("Failed to retrieve version from the global settings db. Assuming this is a pre-1.0 database");
					}
				}
				catch (Exception ex)
				{
					Logger.LogWarning(ex, "Failed to retrieve version from the global settings db. Assuming this is a pre-1.0 database");
				}

				// A null or pre-1.0 value is forced to V0_0, so migrator 0_0 runs and adds the
				// Version column.
				if ((currentVersion == null) || (currentVersion < V1_0))
				{
					currentVersion = V0_0;
				}

				// A positive cmp means the file is older and needs migrating. Zero means it
				// already matches the current version. A negative value means the file carries a
				// newer version than this code knows.
				int cmp = SnapVersions.GlobalSettingsVersion.CompareTo(currentVersion);

				// Already (probably) up to date - just return.
				if (cmp == 0)
					return;

				// Control falls through to the lookup below. A newer version matches a migrator
				// only if one has that exact InputVersion. Otherwise the lookup throws, and
				// Factory deletes and recreates the file.
				if (cmp < 0)
				{
					// Should never get here as the Snap UI should have disallowed this situation
					// (Later we could gracefully fail for servers hosting Snap database files).
					Logger.LogWarning("DB is newer than the current version. This probably should have been " +
									  "prevented in the UI. Continuing anyway and hoping it magically works.");
				}

				// Find our current state
				int iCurrent = OrderedMigrators.FindIndex(migrator => migrator.InputVersion.Equals(currentVersion));
				// Equality is exact, so a stored version that is not one of the chain's
				// InputVersions, such as one between two steps, also ends here.
				if (iCurrent < 0)
					throw new ArgumentException("No migrator is available for this version");

				// Start at the current state, and run through everything up to this version
				for (int i = iCurrent; i < OrderedMigrators.Count; i++)
				{
					// Each step runs through Migration.TryMigrationStep, whose error callback only
					// logs. Failure shows up only as the false return value.
					var migrator = OrderedMigrators[i];
					bool migrateSucceeded = Migration.TryMigrationStep(db, migrator, e =>
					{
						Logger.LogError(e, "Error encountered during global settings migration.");
					});

					// we want to abort at the first failed migration as we don't support out-of-order upgrade steps
					if (!migrateSucceeded)
						break;

					// Status update!
					currentVersion = migrator.OutputVersion;
					// The version is written after each successful step, so the row records how
					// far the chain got even when a later step fails.
					var updateStmt = $"UPDATE {Globals.GlobalSettingsTableName} SET Version='{currentVersion}'";
					db.Execute(updateStmt);
				}

				// Reached with a lower version only after a break. The exception then makes
				// Factory discard the file.
				if (!currentVersion.Equals(SnapVersions.GlobalSettingsVersion))
				{
					throw new Exception(
						$"Global settings failed to fully migrate. Failed at migration step ({currentVersion}), " +
						$"current version ({SnapVersions.GlobalSettingsVersion}).");
				}
			}
		}

		#region Migrators
		/// <summary>
		/// Works on raw column names rather than the current GlobalSettings class, because older
		/// files lack the newer columns.
		/// </summary>
		private class GlobalSettingsDBMigrator_0_0 : TransactMigratorBase
		{
			public override Version InputVersion => V0_0;
			public override Version OutputVersion => V1_0;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Add required columns
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "Version", "varchar");
			}
		}

		/// <summary>
		/// From here on, each migrator's InputVersion is the previous one's OutputVersion;
		/// OrderedMigrators relies on that to walk the chain.
		/// </summary>
		private class GlobalSettingsDBMigrator_1_1 : TransactMigratorBase
		{
			public override Version InputVersion => V1_0;
			public override Version OutputVersion => V1_1;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Add required columns
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "EditorLanguage", "varchar");
			}
		}

		private class GlobalSettingsDBMigrator_1_2 : TransactMigratorBase
		{
			public override Version InputVersion => V1_1;
			public override Version OutputVersion => V1_2;

			/// <summary>
			/// The bool is read as an integer, 0 or 1, from the first row. It is passed as the
			/// fourth argument for each new per-feature passcode column, as migrators 1.3 and 1.9
			/// also do.
			/// </summary>
			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Get current value of PasscodeEnabled
				var passcodeEnabled =
					db.ExecuteScalar<int>($"SELECT PasscodeEnabled FROM {Globals.GlobalSettingsTableName}");

				// Add new columns and set all to value of PasscodeEnabled
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "PasscodeForEditing",
					"integer", passcodeEnabled);
				// All three columns take the same value read once above, so they start out
				// matching PasscodeEnabled.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "PasscodeForSync",
					"integer", passcodeEnabled);
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "PasscodeForSearch",
					"integer", passcodeEnabled);
			}
		}

		private class GlobalSettingsDBMigrator_1_3 : TransactMigratorBase
		{
			public override Version InputVersion => V1_2;
			public override Version OutputVersion => V1_3;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Get current value of PasscodeEnabled
				var passcodeEnabled =
					db.ExecuteScalar<int>($"SELECT PasscodeEnabled FROM {Globals.GlobalSettingsTableName}");

				// Add new column and set it to value of PasscodeEnabled
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "PasscodeForDataTracking",
					"integer", passcodeEnabled);
			}
		}

		private class GlobalSettingsDBMigrator_1_4 : TransactMigratorBase
		{
			public override Version InputVersion => V1_3;
			public override Version OutputVersion => V1_4;

			/// <summary>
			/// Two of these varchar columns, and the other columns this step adds that are not in
			/// the keep list, are dropped later when migrator 1.16 rebuilds the table.
			/// </summary>
			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// A bunch of stuff got added in SnapToPlay 4.4 in one migration
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName,
					"SerializedOffscreenButton1Commands", "varchar");
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName,
					"SerializedOffscreenButton2Commands", "varchar");
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName,
					"UseSecondaryDisplay", "integer", 1);
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName,
					"SecondaryDisplayMode", "integer", 0);
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName,
					"AnalyticsEnabled", "integer", 0);
			}
		}

		private class GlobalSettingsDBMigrator_1_5 : TransactMigratorBase
		{
			public override Version InputVersion => V1_4;
			public override Version OutputVersion => V1_5;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Uses the nested V1_5Breadcrumbs shape, which maps to the same table name, so the
				// table gets only Id and Flags whatever the current Breadcrumbs class contains.
				// Migrator 1.7 later adds LastReviewPromptUtc.
				db.CreateTable<V1_5Breadcrumbs>();

				// Add a default breadcrumbs instance
				if (db.Table<V1_5Breadcrumbs>().FirstOrDefault() == null)
				{
					// Inserted only when the table is empty, so running this step again does not
					// add a second row. Factory's later First call on Breadcrumbs needs this row.
					var b = new V1_5Breadcrumbs();
					db.Insert(b);
				}
			}

			/// <summary>
			/// A dummy Breadcrumb table that is used for the migration to produce a table
			/// of the correct structure and format.
			/// </summary>
			[Table(Globals.BreadcrumbsTableName)]
			private class V1_5Breadcrumbs
			{
				[PrimaryKey, AutoIncrement]
				public int Id { get; private set; }

				public BreadcrumbFlags Flags { get; set; }
			}
		}

		private class GlobalSettingsDBMigrator_1_6 : TransactMigratorBase
		{
			public override Version InputVersion => V1_5;
			public override Version OutputVersion => V1_6;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// This might seem like the wrong place to do the migration of editable values, but we need to setup the
				// breadcrumb table first.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "UseSecondaryDisplay", "integer", 1);
				// Migrator 1.4 already asks for these same two columns with the same values.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SecondaryDisplayMode", "integer", 0);
			}
		}


		private class GlobalSettingsDBMigrator_1_7 : TransactMigratorBase
		{
			public override Version InputVersion => V1_6;
			public override Version OutputVersion => V1_7;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// This is the only step in the chain that alters the Breadcrumbs table rather than
				// GlobalSettings.
				Migration.AddColumnIfNotExists(db, Globals.BreadcrumbsTableName, "LastReviewPromptUtc", "bigint");
			}
		}

		private class GlobalSettingsDBMigrator_1_8 : TransactMigratorBase
		{
			public override Version InputVersion => V1_7;
			public override Version OutputVersion => V1_8;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Neither of these columns is in migrator 1.16's keep list.
				// AdaptiveVolumeButtonsEnabled is, so its value survives; UsePhoenixDesktopAccess
				// is dropped there.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "UsePhoenixDesktopAccess", "integer", 1);
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "AdaptiveVolumeButtonsEnabled", "integer", 1);
			}
		}

		private class GlobalSettingsDBMigrator_1_9 : TransactMigratorBase
		{
			public override Version InputVersion => V1_8;
			public override Version OutputVersion => V1_9;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Get current value of PasscodeEnabled
				var passcodeEnabled =
					db.ExecuteScalar<int>($"SELECT PasscodeEnabled FROM {Globals.GlobalSettingsTableName}");

				// Add new column and set it to value of PasscodeEnabled
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "PasscodeForLightbulb",
					"integer", passcodeEnabled);
			}
		}

		private class GlobalSettingsDBMigrator_1_10 : TransactMigratorBase
		{
			public override Version InputVersion => V1_9;
			public override Version OutputVersion => V1_10;

			/// <summary>
			/// Both search filter columns are absent from the keep list in migrator 1.16, so the
			/// rebuild removes them again.
			/// </summary>
			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Add new columns and set all to default values.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SearchFilterAllowDuplicateMatches", "integer", 0);
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SearchFilterShowHiddenPaths", "integer", 1);
			}
		}

		private class GlobalSettingsDBMigrator_1_11: TransactMigratorBase
		{
			public override Version InputVersion => V1_10;
			public override Version OutputVersion => V1_11;

			/// <summary>
			/// Leaves the schema unchanged. It exists so the chain has a link from 1.10 to 1.11 and
			/// the version row advances.
			/// </summary>
			public override void MigrateInTransaction(SQLiteConnection db)
			{
			}
		}

		/// <summary>
		/// Like migrators 1_15 and 1_18, this only passes the two versions to EmptyMigrator and
		/// links the chain without its own migration code.
		/// </summary>
		private class GlobalSettingsDBMigrator_1_12: EmptyMigrator
		{
			public GlobalSettingsDBMigrator_1_12() : base(V1_11, V1_12)
			{
			}
		}

		private class GlobalSettingsDBMigrator_1_13 : TransactMigratorBase
		{
			public override Version InputVersion => V1_12;
			public override Version OutputVersion => V1_13;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// These three columns, and SerializedSymbolReplacementColors from 1.14, are in
				// migrator 1.16's keep list, so their values survive the rebuild.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SerializedCustomSkinColors", "varchar");
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SerializedCustomHairColors", "varchar");
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SerializedCustomColors", "varchar");
			}
		}

		private class GlobalSettingsDBMigrator_1_14 : TransactMigratorBase
		{
			public override Version InputVersion => V1_13;
			public override Version OutputVersion => V1_14;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SerializedSymbolReplacementColors", "varchar");
			}
		}

		private class GlobalSettingsDBMigrator_1_15 : EmptyMigrator
		{
			public GlobalSettingsDBMigrator_1_15() : base(V1_14, V1_15)
			{
			}
		}
		private class GlobalSettingsDBMigrator_1_16 : TransactMigratorBase
		{
			public override Version InputVersion => V1_15;
			public override Version OutputVersion => V1_16;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Added before the rebuild because the column is in the keep list. The INSERT ...
				// SELECT below reads every kept column from the old table and would fail if this
				// one did not exist.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName, "SecondaryDisplayIndicatorStyle", "integer", 0);
				DropV1_15Columns(db);
			}

			/// <summary>
			/// Rebuilds the table by rename, create, copy and drop, so only the listed columns
			/// survive. Every other column is left behind in the old table and dropped with it.
			/// </summary>
			private void DropV1_15Columns(SQLiteConnection db)
			{
				var columnsToKeep = new string[]
				{
					"CurrentUserId",
					"PasscodeEnabled",
					"Passcode",
					"AudioCueEditorCollapsed",
					"GlobalVisbilityChangeEnabled",
					"WindowsFullScreenModeEnabled",
					"EditorLanguage",
					"PasscodeForEditing",
					"PasscodeForSync",
					"PasscodeForSearch",
					"PasscodeForDataTracking",
					"PasscodeForLightbulb",
					"UseSecondaryDisplay",
					"SecondaryDisplayMode",
					"SecondaryDisplayIndicatorStyle",
					"AnalyticsEnabled",
					"AdaptiveVolumeButtonsEnabled",
					"Version",
					"SerializedCustomColors",
					"SerializedCustomSkinColors",
					"SerializedCustomHairColors",
					"SerializedSymbolReplacementColors",
				};
				// One comma-joined list serves as both the target column list and the SELECT list,
				// so each value lands in the column of the same name.
				var columns = string.Join(",", columnsToKeep);

				// Id is left out of the copy, so each copied row gets a fresh key from the new
				// table. Every name in the keep list must appear in this definition, or the INSERT
				// fails.
				var createNewStatement = "CREATE TABLE GlobalSettings(Id integer primary key autoincrement not null," +
										 "CurrentUserId varchar(36),PasscodeEnabled integer," +
										 "Passcode integer,AudioCueEditorCollapsed integer," +
										 "GlobalVisbilityChangeEnabled integer,WindowsFullScreenModeEnabled integer," +
										 "EditorLanguage varchar,PasscodeForEditing integer," +
										 "PasscodeForSync integer,PasscodeForSearch integer," +
										 "PasscodeForDataTracking integer,PasscodeForLightbulb integer," +
										 "UseSecondaryDisplay integer,SecondaryDisplayMode integer," +
										 "SecondaryDisplayIndicatorStyle integer," +
										 "AnalyticsEnabled integer,AdaptiveVolumeButtonsEnabled integer," +
										 "Version varchar," +
										 "SerializedCustomColors varchar," +
										 "SerializedCustomSkinColors varchar," +
										 "SerializedCustomHairColors varchar," +
										 "SerializedSymbolReplacementColors varchar)";

				// Renaming first frees the name for the new table while keeping the old data
				// available for the copy.
				db.Execute($"ALTER TABLE {Globals.GlobalSettingsTableName} RENAME TO {Globals.GlobalSettingsTableName}_old");
				db.Execute(createNewStatement);
				// Copies every row of the old table, limited to the kept columns.
				db.Execute($"INSERT INTO {Globals.GlobalSettingsTableName}({columns}) SELECT {columns} FROM {Globals.GlobalSettingsTableName}_old");
				// Dropping the renamed table removes all columns that were not copied.
				db.Execute($"DROP TABLE {Globals.GlobalSettingsTableName}_old");
			}
		}

		private class GlobalSettingsDBMigrator_1_17 : TransactMigratorBase
		{
			public override Version InputVersion => V1_16;
			public override Version OutputVersion => V1_17;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// Added after the 1.16 rebuild, so it is not in that step's keep list. A new
				// column added after the rebuild needs its own step like this one.
				Migration.AddColumnIfNotExists(db, Globals.GlobalSettingsTableName,
					"PasscodeForTopBarNavigation", "integer", 0);
			}
		}

		private class GlobalSettingsDBMigrator_1_18 : EmptyMigrator
		{
			public GlobalSettingsDBMigrator_1_18() : base(V1_17, V1_18)
			{
			}
		}

		/// <summary>
		/// Touches no tables, only a file next to the settings database, so the db argument is
		/// unused.
		/// </summary>
		internal sealed class GlobalSettingsDBMigrator_1_19 : TransactMigratorBase
		{
			private const string RoyaltyStateFileName = "RoyaltyState.json";
			public override Version InputVersion => V1_18;
			public override Version OutputVersion => V1_19;

			public override void MigrateInTransaction(SQLiteConnection db)
			{
				// This file is stored in the local user data Snap folder, so grab the path
				// and then delete the file if it exists
				var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
				// Paths and file access come from the container, the same way Factory resolves
				// them.
				var fileStore = CoreIoc.Provider.Resolve<IFileStore>();

				var royaltyStatePath = Path.Combine(appPaths.UserDataDir, RoyaltyStateFileName);
				// The existence check means a missing file is not an error, and the step still
				// succeeds.
				if (fileStore.Exists(royaltyStatePath))
				{
					// Delete the file
					fileStore.DeleteFile(royaltyStatePath);
				}
			}
		}

		private sealed class GlobalSettingsDBMigrator_1_20 : TransactMigratorBase
		{
			public override Version InputVersion => V1_19;
			public override Version OutputVersion => V1_20;

			/// <summary>
			/// Copies the text of analytics.id into royalty.device.id, and only when the target
			/// does not exist and the source reads as non-empty. The variable names the source path
			/// as ssfFilePath, but it points at analytics.id.
			/// </summary>
			public override void MigrateInTransaction(SQLiteConnection db)
			{
				var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
				var fileStore = CoreIoc.Provider.Resolve<IFileStore>();

				// On PC, the royalty registry uses a session id with analytics machine identifer if that is enabled
				// Since this was a bug introduced in 10.0, we want to revert to the older behavior of using the royalty
				// device ID stored in the ssf
				var ssfFilePath = Path.Combine(appPaths.UserDataDir, "analytics.id");
				var royaltyFilePath = Path.Combine(appPaths.UserDataDir, "royalty.device.id");
				// An existing target is left untouched, and the step still succeeds and the
				// version still advances.
				if (fileStore.Exists(royaltyFilePath))
				{
					// Don't overwrite this
					return;
				}

				// A failed read or an empty id skips the copy without an error, so this step does
				// not stop the chain.
				if (!fileStore.TryReadTextFile(ssfFilePath, out var deviceId) || string.IsNullOrEmpty(deviceId))
				{
					return;
				}
				// The value is written exactly as read, with no trimming or checking.
				fileStore.WriteFile(royaltyFilePath, deviceId);
			}
		}
		#endregion
	}
}
