using Microsoft.Extensions.Logging;
using Nito.Disposables;
using SQLite.Net;
using SQLite.Net.Interop;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EventTracking;
using Snap.Core.Ioc;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Sync;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Snap.Core.EntityModel
{
	/// <summary>
	/// POCO model of our Snap page set.  Supports very light change tracking via INotifyPropertyChanged,
	/// by only implementing basic control over properties.
	///
	/// Includes limited fitness functions.  That is, limited business logic for keeping min/max bounds honored
	/// on external changes.
	/// </summary>
	public partial class PageSet
		: ConnectionOwner<SQLiteConnection>
		, IPageSet
	{
		#region Instance Management

		/// <summary>
		/// Migrate the specified page set to the current page set schema version
		/// if the schema version is not the latest.
		/// </summary>
		/// <param name="pageSetDescriptor"></param>
		/// <param name="user"></param>
		public static void MigrateDbIfNecessary(IPageSetDescriptor pageSetDescriptor, IUser user)
		{
			// Returns without opening the file when the stored version already matches the current
			// schema.
			if (SnapVersions.PageSetSchemaVersion.Equals(pageSetDescriptor.SchemaVersion))
			{
				return;
			}

			// The instance is disposed at once. Only the side effects of opening it matter here.
			using (new PageSet(pageSetDescriptor.FilePath, user, null))
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Owned members are released and nulled before base.Dispose, and the null checks
				// make a repeated Dispose skip them.
				_activeLayoutUpdater?.Dispose();
				_activeLayoutUpdater = null;
				_currentPageLanguageUpdater?.Dispose();
				_currentPageLanguageUpdater = null;
				_buttonUsageTrackerBinding?.Dispose();
				_buttonUsageTrackerBinding = null;
				_buttonUsageTracker?.Dispose();
				_buttonUsageTracker = null;
				_searchResultSubscription?.Dispose();
				_searchResultSubscription = null;
				_accessMethodSubscription?.Dispose();
				_accessMethodSubscription = null;
				Editor?.DisposeIfDisposable();
				Editor = null;
				SearchEngine?.Dispose();
				SearchEngine = null;
				Navigator?.Dispose();
				Navigator = null;
				MessageWindow?.Dispose();
				MessageWindow = null;
			}

			base.Dispose(disposing);
		}

		#endregion Instance Management

		#region Page Set Properties

		/// <summary>
		/// This method no longer uses the schema 4.5 LanguageSettingsCollection_Id
		/// to retrieve the LSC instead we use the new `PageSetProperties_Id` which
		/// will be the Id from PageSetProperties created under the new schema. 
		/// </summary>
		/// <returns></returns>
		private LanguageSettingsCollection GetSchema_4_6_LanguageSettingsCollection()
		{
			var settings = User?.Settings;

			// Without user settings a new empty collection is returned, and _properties is left
			// untouched.
			if (settings == null)
			{
				return new LanguageSettingsCollection();
			}

			// This replaces any collection already held by the properties and links it back to
			// them.
			_properties.LanguageSettingsCollection = new LanguageSettingsCollection();
			_properties.LanguageSettingsCollection.__InternalSetPageSetProperties(_properties);

			// Automorph grammar buttons are enabled only for these base languages. Every other
			// language gets false regardless of the user setting.
			var validLanguages = new HashSet<string>
			{
				"en", "es", "nb", "de", "sv", "fr"
			};

			foreach (var language in PageSetQueries.GetPageSetLanguages(this))
			{
				var automorphGrammarEnabled = false;
				// The normalized code is cut at the first underscore, so a result such as "en_US"
				// is compared as "en".
				var isoLanguage = LanguageUtilities.ConformToIso(language).Split(
					'_').First();

				if (validLanguages.Contains(isoLanguage))
				{
					automorphGrammarEnabled = settings.AutomorphGrammarButtonsEnabled;
				}

				_properties.LanguageSettingsCollection.SetAutomorphGrammarButtonsEnabled(
					language,
					automorphGrammarEnabled);
				_properties.LanguageSettingsCollection.SetFormContractionsEnabled(
					language,
					settings.FormContractionsEnabled);
				// English keeps the page set's automorphing model. Every other language uses
				// SwiftKey.
				_properties.LanguageSettingsCollection.SetAutomorphModel(
					language,
					string.Equals(isoLanguage, "en", StringComparison.OrdinalIgnoreCase) ?
						_properties.AutomorphingModel : AutomorphingModel.SwiftKey);
			}

			return _properties.LanguageSettingsCollection;
		}

		#endregion Page Set Properties

		#region Capabilities

		public bool HasToolBarToggleCapability => _properties.HasToolBarToggleCapability;

		public bool HasPageDynamicGridOverrideCapability => _properties.HasPageDynamicGridOverrideCapability;

		public bool HasToolBarCapability => _properties.HasToolBarCapability;

		public bool HasMessageBarCapability => _properties.HasMessageBarCapability;

		public bool HasSwipeNavigationCapability => _properties.HasSwipeNavigationCapability;

		public bool HasDynamicGridCapability => _properties.HasDynamicGridCapability;

		public bool HasMessageBarToggleCapability => _properties.HasMessageBarToggleCapability;

		public bool HasPageMessageBarToggleOverrideCapability => _properties.HasPageMessageBarToggleOverrideCapability;

		public bool HasVocabPlannerCapability => _properties.HasVocabPlannerCapability;

		#endregion Capabilities

		#region Other Public Methods

		/// <summary>
		/// Determines whether the access method is supported in the given page set mode.
		/// </summary>
		/// <param name="mode">The page set mode, may be <code>null</code>.</param>
		/// <param name="buttonSearchPathIsAccessible">Whether the button search path can be reached by the access method.</param>
		/// <returns></returns>
		public static bool ModeSupportsAccessMethod(PageSetMode? mode, bool buttonSearchPathIsAccessible)
		{
			// A null mode never supports an access method.
			if (!mode.HasValue)
			{
				return false;
			}

			// Use and CopyTo always support the access method. Search does only when the button
			// search path is accessible. Every other mode returns false.
			return mode == PageSetMode.Use
				|| mode == PageSetMode.CopyTo
				|| (buttonSearchPathIsAccessible && mode == PageSetMode.Search);
		}

		private void RegenerateAllButtonLinks()
		{
			Execute(db =>
			{
				// All links are deleted first so that saving each command sequence recreates
				// exactly one set of links.
				db.Execute("DELETE FROM " + ButtonPageLink.TableName);

				// Ensure that every button has a link, even those in disabled languages
				foreach (var page in db.Table<Page>())
				{
					// Pages read straight from the table are attached to this page set before
					// their buttons are used.
					page.__InternalSetPageSet(this);

					foreach (var button in page.Buttons)
					{
						button.CommandSequence.Save();
					}
				}
			});
		}

		private void RemoveReferencesToPage(Page page)
		{
			// Every cached reference to the page is dropped so nothing keeps using it after
			// removal.
			_pagesCache.Remove(page.UniqueId);

			if (page == _activeHomePage)
			{
				_activeHomePage = null;
			}

			if (page == _dashboard)
			{
				_dashboard = null;
			}

			if (page == _messageBar)
			{
				_messageBar = null;
			}

			// if the current toolbar is deleted, update the current toolbar to the suitable one
			if (page == CurrentToolBar)
			{
				CurrentToolBar = null;
				// Navigator must be set here. The page set language is used when the current page
				// has none.
				var lang = Navigator.CurrentPage.Language ?? Language;
				UpdateCurrentToolbarIfNecessary(lang);
			}
		}
	
		/// <summary>
		/// Automatically assign a language to explicitly set to buttons that <em>do not</em> have an explicitly
		/// set language.  Does not apply to any non-Inflector buttons.
		/// </summary>
		private void SetInflectorButtonsLanguageExplicitly()
		{
			Execute(db =>
			{
				// The sync values are captured before any button changes and written back
				// afterwards. This fix-up therefore leaves the page set and page sync values as
				// they were.
				var pageSetSyncValue = SyncValue;

				// Returns each page unique id at most once, for pages that hold Inflector buttons.
				var query = new[]
				{
					"SELECT " + PageUniqueIdCol.FullColumnName + " AS Item",
					"FROM " + PageIdCol.TableName,
					"INNER JOIN " + ElementReferenceIdCol.TableName + " ON " + ElementReferencePageIdCol.FullColumnName + " = " + PageIdCol.FullColumnName,
					"INNER JOIN " + ButtonElementReferenceIdCol.TableName + " ON " + ButtonElementReferenceIdCol.FullColumnName + " = " + ElementReferenceIdCol.FullColumnName,
					"WHERE " + ButtonContentTypeCol.FullColumnName + " == " + (int)ButtonContentType.Inflector,
					"GROUP BY " + PageIdCol.FullColumnName,
					"HAVING " + ElementReferenceLanguageCol.FullColumnName + " is NULL OR "
						+ ElementReferenceLanguageCol.FullColumnName + " == ''"
				}.Combine("\n");

				var pages = db.Query<GenericObjectWrapper<string>>(query).ToList();

				// With no matching pages, nothing is saved and the page set sync value is not
				// rewritten.
				if (!pages.Any())
				{
					return;
				}

				foreach (var guidString in pages)
				{
					var page = LoadPage(Guid.Parse(guidString.Item), false);
					// Captured before the save transaction so it can be restored at the end of
					// this iteration.
					var pageSyncValue = page.SyncValue;

					// Set all the inflector buttons' language directly
					page.PerformSaveTransaction(() =>
					{
						var inflectorButtons = page.Buttons.Where(b =>
							b.ContentType == ButtonContentType.Inflector
							&& String.IsNullOrEmpty(b.Language));
						foreach (var b in inflectorButtons)
						{
							// Buttons on a page with no language take the page set language.
							b.Language = page.Language ?? Language;
							b.Save(false);
						}

						return true;
					});

					page.UpdateSyncValue(pageSyncValue);
					// Recorded as a change, not a deletion.
					SyncData.Update(db, SyncData.Factory(page, deleted: false));
				}

				UpdateSyncValue(pageSetSyncValue);
			});
		}

		#endregion Other Public Methods
		
		/// <summary>
		/// Initiate migration to the latest version of the database schema when required to open a non-latest version.
		/// </summary>
		/// <param name="connectionOwner"></param>
		/// <param name="user"></param>
		/// <param name="migrationCallback"></param>
		private void MigratePageSetDbToLatest(
			IConnectionOwner<SQLiteConnection> connectionOwner,
			IUser user,
			IMigrationCallback migrationCallback)
		{
			_migrationUser = user;
			Version version = null;
			int schemaComparison;
			try
			{
				if (!Version.TryParse(
					connectionOwner.Execute(db => db.ExecuteScalar<string>("SELECT SchemaVersion FROM PageSetProperties")),
					out version))
				{
					_logger.LogWarning("Failed to retrieve version from the page set db. Assuming this is a pre-1.0 database");
				}
			}
			catch (Exception exception)
			{
				_logger.LogWarning(
					exception,
					"Failed to retrieve version from the page set db. Assuming this is a pre-1.0 database");
			}

			// An unreadable, unparsable or pre-1.0 version is treated as 1.0. For example, "0.9"
			// or an empty table both start the chain at the 1.0 migrator.
			if (version == null || version < V1_0)
			{
				version = V1_0;
			}

			// Zero means the database is current. A negative result means the database was written
			// by a newer schema and cannot be opened.
			schemaComparison = SnapVersions.PageSetSchemaVersion.CompareTo(version);
			if (schemaComparison == 0)
			{
				return;
			}

			if (schemaComparison < 0)
			{
				throw new PageSetNewerSchemaException(version);
			}

			// Migration can only start at a version that is exactly the input of some migrator. A
			// stored version between two steps throws.
			var index = OrderedMigrators.FindIndex((TransactMigratorBase migrator) =>
				migrator.InputVersion.Equals(version));
			if (index < 0)
			{
				throw new InvalidOperationException("No migrator is available for the page set schema version");
			}

			for (var i = index; i < OrderedMigrators.Count; i++)
			{
				var migrator = OrderedMigrators[i];
				if (migrationCallback != null)
				{
					migrationCallback.AboutToRunMigrationStep(
						connectionOwner,
						migrator.InputVersion,
						migrator.OutputVersion);
				}

				// A failed step stops the chain without rethrowing. The version stays at the last
				// completed step, so the check below throws. Example: a 1.0 database with steps
				// 1.0→2.0→3.0 where the second step fails is left stored as 2.0, and opening it
				// fails.
				if (!TryMigrationStep(
					connectionOwner,
					migrator,
					e => _logger.LogError(e, "Error encountered during page set migration.")))
				{
					if (migrationCallback != null)
					{
						migrationCallback.MigrationStepFailed(connectionOwner, migrator.InputVersion, migrator.OutputVersion);
					}

					break;
				}

				version = migrator.OutputVersion;

				// The schema version is written after every successful step, not once at the end.
				// A run that stops part way leaves the database marked at the last step that
				// completed, and the next open resumes from there.
				connectionOwner.Execute(
					db => db.Execute("UPDATE PageSetProperties SET SchemaVersion=?", version.ToString()));

				if (migrationCallback != null)
				{
					migrationCallback.MigrationStepCompleted(connectionOwner, migrator.InputVersion, migrator.OutputVersion);
				}
			}

			if (!version.Equals(SnapVersions.PageSetSchemaVersion))
			{
				throw new InvalidOperationException(
					string.Format(
						"Page Set has not been fully updated after migration. Page Set schema version ({0}), current version ({1}).",
						version,
						SnapVersions.PageSetSchemaVersion));
			}

			if (CoreIoc.Provider.TryResolve<IApplicationInfo>(out var info))
			{
				if (info.GetAppBuildProperties().ReleasePhase == ReleasePhase.PreProduction)
				{
					// Stamping runs only after a complete migration, and only when an
					// IApplicationInfo is registered and reports a pre-release build.
					StampPreReleaseContent(connectionOwner);
				}
			}
		}

		/// <summary>
		/// Insert or update the commands sequence for the button
		/// </summary>
		/// <param name="db"></param>
		/// <param name="buttonId"></param>
		/// <param name="serializedCommands"></param>
		/// <param name="update"></param>
		private static void SetCommandsForButton(SQLiteConnection db, int buttonId, string serializedCommands, bool update)
		{
			string commandQueryStr;

			// An update only changes an existing CommandSequence row. If none exists for the
			// button, nothing is written.
			if (update)
			{
				commandQueryStr =
					"UPDATE CommandSequence SET SerializedCommands = ? WHERE ButtonId == ?";
			}
			else
			{
				commandQueryStr =
					"INSERT INTO CommandSequence (SerializedCommands, ButtonId) VALUES (?, ?)";
			}

			var statement = db.Platform.SQLiteApi.Prepare2(db.Handle, commandQueryStr);
			if (statement == null)
			{
				throw new Exception("Failed to prepare update statement in SetCommandsForButton()");
			}

			var ptr = new IntPtr(-1);
			// Finalize runs in finally so the prepared statement is released even if binding or
			// stepping throws.
			try
			{
				db.Platform.SQLiteApi.BindText16(statement, 1, serializedCommands, -1, ptr);
				db.Platform.SQLiteApi.BindInt(statement, 2, buttonId);
				db.Platform.SQLiteApi.Step(statement);
			}
			finally
			{
				db.Platform.SQLiteApi.Finalize(statement);
			}

			// CommandFlags is overwritten with SerializedCommands alone, replacing any flags the
			// button had.
			db.Execute($"UPDATE Button SET CommandFlags = {(int)ButtonCommandFlags.SerializedCommands} WHERE Id == ?", buttonId);
		}
			
		#region VocabPlanner

		/// <summary>
		/// The current VocabPlanner list's uniqueId
		/// </summary>
		public Guid VocabPlannerCurrentListUniqueId
		{
			get
			{
				return this._properties.VocabPlannerCurrentListUniqueId;
			}

			set
			{
				// An unchanged id skips both the save and the notification.
				if (this.VocabPlannerCurrentListUniqueId == value)
				{
					return;
				}
				
				this._properties.VocabPlannerCurrentListUniqueId = value;
				this._properties.Save();

				this.OnPropertyChanged("VocabPlannerCurrentListUniqueId");
			}
		}

		/// <summary>
		/// The current VocabPlanner service
		/// </summary>
		public IVocabPlannerService VocabPlannerService
		{
			get
			{
				return this._vocabPlannerService;
			}

			private set
			{
				// Assigning the same service does not raise PropertyChanged.
				if (object.Equals(this._vocabPlannerService, value))
				{
					return;
				}

				this._vocabPlannerService = value;
				this.OnPropertyChanged("VocabPlannerService");
			}
		}

		/// <summary>
		/// Whether the VocabPlanner feature is enabled or not
		/// </summary>
		public bool VocabPlannerEnabled
		{
			get
			{
				return this._vocabPlannerEnabled;
			}

			set
			{
				if (this._vocabPlannerEnabled == value)
				{
					return;
				}

				// Unlike a mode change, setting this property writes the value to the page set
				// properties.
				this.SetVocabPlannerEnabled(value, persist: true, notify: true);
				this.OnPropertyChanged("VocabPlannerEnabled");
			}
		}

		/// <summary>
		/// An event that is fired when the VocabPlanner's state is changed
		/// Need to fire two events, one when the state is changed, and one after it is fully updated (so the change is complete)
		/// </summary>
		public event VocabPlannerStateChanged VocabPlannerStateChanged;

		/// <summary>
		/// Updates the VocabPlanner enabled value and the current VocabPlannerService based on the current page set mode.
		/// </summary>
		/// <param name="mode">The new mode</param>
		/// <param name="notify">Notify any state change event handlers - used later in the VocabPlanner service event propagation chains</param>
		public void UpdateVocabPlannerEnabledForMode(PageSetMode mode, bool notify)
		{
			// Mode changes never persist the setting. Use and VocabPlannerEdit turn VocabPlanner
			// on only when the stored setting allows it. Edit, Search and CopyTo turn it off. Any
			// other mode leaves it unchanged.
			switch (mode)
			{
				case PageSetMode.Use:
				case PageSetMode.VocabPlannerEdit:
					if (this._properties.VocabPlannerEnabled && !this._vocabPlannerEnabled)
					{
						// VocabPlanner is not currently enabled for this page set but is configured correctly, so turn on
						this.SetVocabPlannerEnabled(true, persist: false, notify: notify);
					}
					break;

				case PageSetMode.Edit:
				case PageSetMode.Search:
				case PageSetMode.CopyTo:
					if (this.VocabPlannerEnabled)
					{
						this.SetVocabPlannerEnabled(false, persist: false, notify: notify);
					}
					break;
			}
		}

		/// <summary>
		/// Gets a list of VocabPlanner lists from this page set
		/// </summary>
		/// <returns></returns>
		public IEnumerable<VocabList> GetVocabLists()
		{
			// Enumeration is lazy. The table is read when the caller iterates, and each list is
			// attached to this page set as it is yielded.
			var vocabLists = this.Execute(db => db.Table<VocabList>());

			foreach (var vocabList in vocabLists)
			{
				vocabList.__InternalSetPageSet(this);
				yield return vocabList;
			}
		}

		/// <summary>
		/// Gets the vocab list by unique id from the page set
		/// </summary>
		/// <param name="vocabListUniqueId"></param>
		/// <returns></returns>
		public VocabList GetVocabList(Guid vocabListUniqueId)
		{
			var vocabList = this.Execute(db => db.Table<VocabList>().FirstOrDefault(wl => wl.UniqueId.Equals(vocabListUniqueId)));

			// Returns null when no list has the id.
			if (vocabList != null)
			{
				vocabList.__InternalSetPageSet(this);
			}

			return vocabList;
		}
		
		/// <summary>
		/// Gets the page unique ids of pages explicitly forced visible in VocabPlanner mode.
		/// VocabPlanner tries to derive these pages based on which pages the tutorial mentions, but the user can
		/// optionally override to display other pages.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Guid> GetVocabPlannerForcedVisiblePages()
		{
			return this.Execute(db => db.Table<Page>().Where(p => p.VocabPlannerForcedVisible).Select(p => p.UniqueId));
		}

		private void SetVocabPlannerEnabled(bool value, bool persist, bool notify)
		{
			if (notify)
			{
				this.VocabPlannerStateChanged?.Invoke(VocabPlannerChangeState.ChangeStarted);
			}

			// Order matters here. ChangeStarted fires before any state changes, and the field is
			// set before the service is created or disposed.
			this._vocabPlannerEnabled = value;

			if (persist)
			{
				this._properties.VocabPlannerEnabled = value;
				this._properties.Save();
			}

			if (value)
			{
				if (this.VocabPlannerService == null)
				{
					// Missing layouts are completed before the service is created, so the service
					// never sees a page without the layout it needs.
					this.PersistMissingPageLayouts();
					this.VocabPlannerService = new VocabPlannerService(this);
				}
			}
			else
			{
				this.VocabPlannerService?.Dispose();
				this.VocabPlannerService = null;
			}

			this.OnPropertyChanged("VocabPlannerEnabled");

			// When VocabPlanner is off this becomes null, which takes the button mode delegate
			// off.
			this.ButtonModeStateDelegateOwner = this.VocabPlannerService;

			// Make sure pages get the correct screens and navigation buttons enabled
			foreach (var page in this._pagesCache.Select(kvp => (kvp.Key, kvp.Value)))
			{
				page.Item2.CurrentLayout.EnsureProperScreensAndScrollButtons(this.Mode);
			}

			// ChangeEnded is posted to the main thread and fires after this method returns. If no
			// dispatcher is registered, no ChangeEnded event is raised at all.
			if (notify && CoreIoc.Provider.TryResolve<IMainThreadDispatcher>(out var dispatcher))
			{
				dispatcher.RequestMainThreadAction(() => this.VocabPlannerStateChanged?.Invoke(VocabPlannerChangeState.ChangeEnded));
			}
		}

		/// <summary>
		/// A PageSet upgraded to support VocabPlanner may have pages with discrepancies between how the page properties and page layouts are defined.
		/// This is intentional, since existing logic doesn't want to overwrite the actual pageset structure, but VocabPlanner needs to wipe out such discrepancies.
		///
		/// This method looks for such discrepancies and completes the needed page layouts using existing code that can be later deficient by VocabPlanner tempowrarily.
		/// The next save operations of the pages in question will purge the misconfiguration completely.
		/// </summary>
		private void PersistMissingPageLayouts()
		{
			var gridSize = this.GridDimension;
			var useNav = ShouldUseNavigationButtons(this.GridDimension);
			// The language level falls back to 0 when there is no user or no settings.
			var desiredPageLayoutSetting = new PageLayoutSetting(gridSize, useNav, this.User?.Settings?.LanguageLevel ?? 0);

			// Define the query to retrieve all pages that show defaults (but not overridden layouts) but don't have the desired layout
			var missingNonOverrideLayoutsQuery = new[]
			{
				"SELECT " + PageUniqueIdTblCol.FullColumnName,
				"FROM " + PageIdTblCol.TableName,
				"WHERE " + PageTypeTblCol.FullColumnName + " == " + (int)PageType.Grid + " AND",
				"  " + PageGridDimensionTblCol.FullColumnName + " IS NULL AND",
				"  " + PageIdTblCol.FullColumnName + " NOT IN",
				"    (SELECT " + PageLayoutPageIdTblCol.FullColumnName + " FROM " + PageLayoutPageIdTblCol.TableName + " WHERE " + PageLayoutPageLayoutSettingTblCol.FullColumnName + " == ?)" // SQLite param
			}.Combine("\n");

			// Define the query to retrieve all pages that have overridden grid dimensions
			var overriddenLayoutsQuery = new[]
			{
				"SELECT " + PageIdTblCol.FullColumnName + ", " + PageGridDimensionTblCol.FullColumnName + ", " + PageUniqueIdTblCol.FullColumnName,
				"FROM " + PageIdTblCol.TableName,
				"WHERE " + PageTypeTblCol.FullColumnName + " == " + (int)PageType.Grid + " AND",
				"  " + PageGridDimensionTblCol.FullColumnName + " IS NOT NULL"
			}.Combine("\n");

			// Define the query to retrieve the layout by page ID and page layout setting, if one exists
			var missingOverriddenLayoutQuery = new[]
			{
				"SELECT " + PageLayoutIdTblCol.FullColumnName,
				"FROM " + PageLayoutIdTblCol.TableName,
				"WHERE " + PageLayoutPageIdTblCol.FullColumnName + " == ? AND",
				"  " + PageLayoutPageLayoutSettingTblCol.FullColumnName + " == ?" // SQLite params
			}.Combine("\n");

			// Perform all this within a transaction to avoid unnecessary page saves
			this.Execute(db => db.RunInTransaction(() =>
			{
				// Retrieve all the pages that don't have a pageset-default layout object with the desired settings and set up such a layout over them and save
				var statement = db.Platform.SQLiteApi.Prepare2(db.Handle, missingNonOverrideLayoutsQuery);
				if (statement == null)
				{
					return;
				}

				// A length of -1 reads the string up to its terminator. The IntPtr(-1) destructor
				// value is SQLite's transient marker, so SQLite copies the text before the call
				// returns.
				db.Platform.SQLiteApi.BindText16(statement, 1, desiredPageLayoutSetting.Serialize(), -1, new IntPtr(-1));
				while (db.Platform.SQLiteApi.Step(statement) == Result.Row)
				{
					var guidStr = db.Platform.SQLiteApi.ColumnText16(statement, 0);
					// Saving the page is what creates the missing default layout.
					this.LoadPage(new Guid(guidStr), false).Save();
				}

				db.Platform.SQLiteApi.Finalize(statement);

				// Retrieve all the pages that have an overridden grid and make sure they have a layout object with the combined desired settings and save
				var statement2 = db.Platform.SQLiteApi.Prepare2(db.Handle, overriddenLayoutsQuery);
				if (statement2 == null)
				{
					return;
				}

				while (db.Platform.SQLiteApi.Step(statement2) == Result.Row)
				{
					var pageId = db.Platform.SQLiteApi.ColumnInt64(statement2, 0);
					var gridSizeStr = db.Platform.SQLiteApi.ColumnText16(statement2, 1);
					var guidStr = db.Platform.SQLiteApi.ColumnText16(statement2, 2);

					var statement3 = db.Platform.SQLiteApi.Prepare2(db.Handle, missingOverriddenLayoutQuery);
					if (statement3 == null)
					{
						return;
					}

					// Pages with their own grid need a layout built from that grid, not from the
					// page set grid.
					var overriddenGridSize = new GridDimension(gridSizeStr);
					var useNav2 = ShouldUseNavigationButtons(overriddenGridSize);
					var desiredPageLayoutSetting2 = new PageLayoutSetting(overriddenGridSize, useNav2, this.User?.Settings?.LanguageLevel ?? 0);

					db.Platform.SQLiteApi.BindInt64(statement3, 1, pageId);
					db.Platform.SQLiteApi.BindText16(statement3, 2, desiredPageLayoutSetting2.Serialize(), -1, new IntPtr(-1));

					// If we didn't have the desired page layout...
					if (db.Platform.SQLiteApi.Step(statement3) != Result.Row)
					{
						// ... save the page which will create the missing layout
						this.LoadPage(new Guid(guidStr), false).Save();
					}

					db.Platform.SQLiteApi.Finalize(statement3);
				}

				db.Platform.SQLiteApi.Finalize(statement2);
			}));
		}

		#region Sync

		public void UpdateSyncValue(SyncValue syncValue)
		{
			// The value is persisted before PageSetChangedEvent is raised, which passes null event
			// args.
			_synchronization.SyncValue = syncValue;
			_synchronization.Persist();
			PageSetChangedEvent?.Invoke(this, null);
		}

		/// <summary>
		/// A new identifier is built on every read from the item type name and the page set
		/// UniqueId.
		/// </summary>
		public SyncIdentifier SyncIdentifier => new SyncIdentifier(
			SyncableItemType.SnapPageSet.ToString(),
			UniqueId.ToString());

		public SyncValue SyncValue => _synchronization.SyncValue;

		public event EventHandler PageSetChangedEvent;

		#endregion

		#endregion VocabPlanner
	}
}
