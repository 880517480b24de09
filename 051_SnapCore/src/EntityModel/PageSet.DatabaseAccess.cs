/*
 * Opens or creates the SQLite database behind a page set and builds the runtime state that works
 * on it. Init either migrates an existing file and reads its Synchronization and PageSetProperties
 * rows, or creates every table and seeds a home page, a dashboard and a message bar; PrepareForUse
 * then builds the navigator, editor, command processor and search engine, and returns early if
 * that has already been done. Pages are read through LoadPage into _pagesCache, so reading a page
 * id twice yields the object cached the first time, and AddPage and RemovePage keep that cache,
 * the navigator and the page events in step. Home-page and keyboard overrides map grid sizes to
 * page ids inside _properties and are stored by saving it. Toolbar pages are found or created per
 * language, and their ids are remembered in _perLanguageToolBarGuids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.Ioc;
using Snap.Core.IO;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Services;
using Snap.Core.Sync;
using static Snap.Core.Sync.ClientCentricSyncModel;
using Snap.Core.WeakSubscription;
using SQLite.Net;
using SQLite.Net.Interop;
using SQLiteNetExtensions.Attributes;
using Briteza.Access;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using Snap.Core.DataModel;
#pragma warning disable 67
namespace Snap.Core.EntityModel
{
    public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet, IColorReplacementInfoProvider
    {
        #region Initialization

        /// <summary>
        /// _filePath is set before any database work because OpenConnection opens the file from it.
        /// A file that already exists is migrated and then read. A new file gets every table, one
        /// persisted Synchronization row, and a properties row whose home, dashboard and message
        /// bar ids point at pages created here.
        /// </summary>
        private void Init(string filePath, bool prepareForUse, IMigrationCallback migrationCallback)
        {
            _filePath = filePath;

            if (CoreIoc.Provider.Resolve<IFileStore>().Exists(filePath))
            {
                // Migration runs before the reads below, so Synchronization and PageSetProperties
                // are read with the current schema. First() expects each of these tables to hold a
                // row.
                MigratePageSetDbToLatest(this, User, migrationCallback);

                Execute((db) =>
                {
                    _synchronization = db.Table<Synchronization>().First();
                    // Rows read straight from a table are not yet tied to this page set. These
                    // internal setters attach them, just as the new-file branch does before it
                    // uses its own rows.
                    _synchronization.__InternalSetConnectionOwner(this);

                    _properties = db.Table<PageSetProperties>().First();
                    _properties.__InternalSetPageSet(this);
                });
            }
            else
            {
                Execute((db) =>
                {
                    // All entity tables of a new page set are created in one Execute call.
                    // ButtonPageLink and PageExtra get their tables separately below, through
                    // their own factories.
                    db.CreateTable<SyncData>();
                    db.CreateTable<Page>();
                    db.CreateTable<PageLayout>();
                    db.CreateTable<ElementPlacement>();
                    db.CreateTable<ScanGroup>();
                    db.CreateTable<Button>();
                    db.CreateTable<CommandSequence>();
                    db.CreateTable<PageSetData>();
                    db.CreateTable<Whiteboard>();
                    db.CreateTable<WhiteboardImage>();
                    db.CreateTable<WhiteboardDoodlePath>();
                    db.CreateTable<ButtonUsage>();
                    db.CreateTable<ButtonUsageBlock>();
                    db.CreateTable<Synchronization>();
                    db.CreateTable<PageSetProperties>();
                    db.CreateTable<ElementReference>();
                    db.CreateTable<MessageWindowElement>();
                    db.CreateTable<SymbolColorData>();
                    db.CreateTable<VocabList>();
                    db.CreateTable<VocabListEntry>();
                });


                // These should be empty, there is no rows
                // It is just to create the tables
                ButtonPageLink.FactoryTable(this);
                PageExtra.FactoryTable(this);
                // The new Synchronization row starts with a default SyncValue and is written at
                // once. The next time this file is opened, Init reads this row back with First().
                _synchronization = new Synchronization();
                _synchronization.__InternalSetConnectionOwner(this);
                _synchronization.SyncValue = default(SyncValue);
                _synchronization.Persist();
                // The properties object is inserted only at the end of this branch, after the
                // three page ids are set on it.
                _properties = PageSetProperties.Factory();
                _properties.__InternalSetPageSet(this);

                // Each FactoryPage call creates a page, and its UniqueId is recorded in
                // _properties. The home page and the dashboard are grids; the message bar has its
                // own page type.
                var homepage = FactoryPage(PageType.Grid, "Home Page");
                _properties.DefaultHomePageUniqueId = homepage.UniqueId;
                var dashboardPage = FactoryPage(PageType.Grid, "Dashboard");
                _properties.DashboardUniqueId = dashboardPage.UniqueId;
                var messageBarPage = FactoryPage(PageType.MessageBar, "Message Bar");
                // The message window element is added at a default GridPosition. Its span covers
                // every column of the message bar's current layout and one row. The operation runs
                // through ExecuteAndInvert before the page is saved.
                messageBarPage.FactoryAddElementReferenceOperation(ElementReference.Factory(ElementType.MessageWindow), new GridPosition(), new GridSpan(messageBarPage.CurrentLayout.PageLayoutSetting.GridDimension.Columns, 1), true, "").ExecuteAndInvert();
                messageBarPage.Save();
                _properties.MessageBarUniqueId = messageBarPage.UniqueId;
                // Inserting only now means the stored properties row already carries the home,
                // dashboard and message bar ids.
                this.Execute(db => db.Insert(_properties));
            }

            // When prepareForUse is false, the page set has its data but no navigator, editor or
            // search engine until PrepareForUse is called.
            if (prepareForUse)
            {
                PrepareForUse();
            }
        }

        #region SQLite Database Access

        /// <summary>
        /// Builds each connection on the resolved SQLite platform for _filePath. When an
        /// ISqliteUnicode service is registered, the page set's language is read first and handed
        /// to it to set up normalized LIKE matching. Foreign key enforcement is turned on for every
        /// connection returned.
        /// </summary>
        protected override SQLiteConnection OpenConnection()
        {
            var connection = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), _filePath, true);

            ISqliteUnicode sqliteUnicode;
            if (CoreIoc.Provider.TryResolve<ISqliteUnicode>(out sqliteUnicode))
            {
                string toolbarLanguageForCull = null;

                // If the column or table is missing, this query throws. The exception is swallowed
                // and the language stays null, and null is also the result when the table has no
                // row. Either way, EnableUnicodeNormalizedLike receives null.
                try
                {
                    toolbarLanguageForCull = connection.Query<GenericObjectWrapper<string>>($"SELECT {PageSetPropertiesLanguageCol.ColumnName} AS Item FROM {PageSetPropertiesLanguageCol.TableName} LIMIT {1}").Select(v => v.Item).FirstOrDefault();
                }
                catch (Exception)
                {
                    // This table may not be present on all page sets
                }

                sqliteUnicode.EnableUnicodeNormalizedLike(connection, toolbarLanguageForCull);
            }

            // SQLite leaves foreign key checks off on each new connection by default, so they are
            // switched on here.
            connection.SetForeignKeysEnabled(true);
            return connection;
        }

        /// <summary>
        /// Builds the runtime objects in dependency order. IsPreparedForUse is set only at the end,
        /// so a throw part way through leaves it false and a later call runs again from the start.
        /// </summary>
        public void PrepareForUse()
        {
            if (IsPreparedForUse)
            {
                return;
            }

            MessageWindow = new MessageWindow(this);
            // The constructor hands back, through the out parameter, the delegate that
            // OnCurrentPageLanguageChanged later uses to pass the current page's language model
            // into the neutral model.
            NeutralLanguageModel = new NeutralLanguageModel(LanguageModel, out _updateNeutralLanguageModel);

            var navigator = new PageSetNavigator();
            Navigator = navigator;
            navigator.Initialize(this);

            _activeLayoutUpdater = new ActiveLayoutUpdater(this);
            _currentPageLanguageUpdater = new CurrentPageLanguageUpdater(this, OnCurrentPageLanguageChanged);
            _stringsLocaleUpdater = new CurrentStringsLocaleUpdater();

            // Need to initialize this after the navigator is successfully initialized since initial page load is triggered via a page change notification.
            InitializeCurrentLanguage();

            // The editor, the command processor and the search engine all take the initialized
            // navigator. The command processor is given WillExecuteCommands and
            // DidExecuteCommands, which wrap each command run in a strings-locale context.
            Editor = new PageSetEditor(Navigator);
            CommandProcessor = new CommandProcessor(Navigator, WillExecuteCommands, DidExecuteCommands);

            SearchEngine = new PageSetSearchEngine(Navigator);
            // Both subscriptions are weak and are held in fields. The access method is also copied
            // here, so AccessMethodType has a value before any change notification arrives.
            _searchResultSubscription = SearchEngine.SafeWeakSubscribe<ButtonSearchResult>(nameof(SearchEngine.SearchResult), OnSearchResultChanged);

            _accessMethodSubscription = User.SafeWeakSubscribe<AccessMethodType>(nameof(User.AccessMethodType), OnAccessMethodChanged);
            AccessMethodType = User.AccessMethodType;

            MessageBar.Visible = true;
            UpdateVocabPlannerEnabledForMode(Mode, false);

            IsPreparedForUse = true;
        }

        /// <summary>
        /// Starts with the current page's language model. The page set's LanguageModel is used
        /// instead when there is no navigator, no current page, or the page uses the neutral model.
        /// OnCurrentPageLanguageChanged ignores null and neutral models, so this fallback is what
        /// lets the first call take effect.
        /// </summary>
        private void InitializeCurrentLanguage()
        {            
            ILanguageModel currentPageLanguageModel = Navigator?.CurrentPage?.LanguageModel;

            if (currentPageLanguageModel == null || currentPageLanguageModel is NeutralLanguageModel)
            {
                currentPageLanguageModel = LanguageModel;
            }

            OnCurrentPageLanguageChanged(currentPageLanguageModel);
        }

        /// <summary>
        /// Built-in symbols are un-embedded first, then the page cache is cleared and refilled on a
        /// single connection.
        /// </summary>
        public void RefreshCachedData()
        {
            PageSetUtilities.UnEmbedBuiltInSymbols(this);

            Execute(QueryAndCacheAllPages);
        }

        /// <summary>
        /// Drops the cached pages and reads every page afresh from the database into the page cache.
        /// The cache keeps only the most recent pages, so on a large set the last ones read stay.
        /// </summary>
        private void QueryAndCacheAllPages(SQLiteConnection db)
        {
            // Clearing first makes LoadPage read every page below from the database instead of
            // returning an existing cached object.
            _pagesCache.Clear();
            foreach (var pageId in db.Query<GenericObjectWrapper<int>>($"SELECT {PageIdCol.ColumnName} AS Item FROM {PageIdCol.TableName}").Select(v => v.Item))
            {
                LoadPage<Page>(pageId, db);
            }
        }

        /// <summary>
        /// Loads the page with the given row id on the given connection. A page already in the cache
        /// is returned as cached; otherwise the page read is given this page set and cached.
        /// </summary>
        private TPage LoadPage<TPage>(int pageId, SQLiteConnection db) where TPage : Page
        {
            // The row is always read, even when the cache already holds the page. In that case the
            // fresh object is dropped, the cached one is returned, and the factory never runs.
            var page = db.Get<TPage>(pageId);
            return (TPage)_pagesCache.Get(page.UniqueId, () =>
            {
                page.__InternalSetPageSet(this);
                return page;
            });
        }
        #endregion

        /// <summary>
        /// Walks every page id on one connection. A button gets a new Guid either whenever
        /// overwriteExisting is true or only when its UniqueId is Guid.Empty. Each changed button
        /// is saved on its own. The pages pass through LoadPage, so they also end up in the cache.
        /// </summary>
        public void PopulateButtonGuids(bool overwriteExisting)
        {
            Execute(db =>
            {
                foreach (int pageId in db.Query<GenericObjectWrapper<int>>($"SELECT {PageIdCol.ColumnName} AS Item FROM {PageIdCol.TableName}").Select(v => v.Item))
                {
                    var page = LoadPage<Page>(pageId, db);
                    foreach (var button in page.Buttons)
                    {
                        if (overwriteExisting || button.UniqueId == Guid.Empty)
                        {
                            button.__InternalSetUniqueId(Guid.NewGuid());
                            button.Save();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Static, so it works with any connection owner. Inside one transaction it reads
        /// ContentIdentifier and rewrites SerializedMetadata for every page whose metadata does not
        /// contain the marker. The new metadata is pre-release metadata built from that identifier
        /// and the page's UniqueId.
        /// </summary>
        public static void StampPreReleaseContent(IConnectionOwner<SQLiteConnection> connectionOwner)
        {
            connectionOwner.Execute(db =>
            {
                db.RunInTransaction(() =>
                {
                    var contentIdentifier = db.ExecuteScalar<string>("SELECT ContentIdentifier FROM PageSetProperties");

                    var query = new[]
                    {
                        "SELECT UniqueId",
                        "FROM Page",
                        $"WHERE SerializedMetadata NOT LIKE ?"
                    }.Combine("\n");

                    // The SELECT is stepped through the low-level statement API while each UPDATE
                    // runs on the same connection inside the loop. The finally block finalizes the
                    // statement even when an update or a Guid parse throws.
                    var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, query);
                    if (stmt == null)
                    {
                        throw new Exception("Failed to create sqlite statement during pre-release stamping.");
                    }

                    try
                    {
                        // The pattern is bound as parameter 1, and the % wildcards match the
                        // marker anywhere in the text. A length of -1 reads up to the terminator.
                        // The IntPtr(-1) destructor is SQLite's SQLITE_TRANSIENT value, which
                        // makes SQLite keep its own copy of the string.
                        db.Platform.SQLiteApi.BindText16(stmt, 1, "%__PreRelease__%", -1, new IntPtr(-1));

                        while (db.Platform.SQLiteApi.Step(stmt) == Result.Row)
                        {
                            // UniqueId is stored as text. new Guid below throws on text that is
                            // not a Guid, and the exception makes RunInTransaction roll back every
                            // update made so far.
                            var uniqueId = db.Platform.SQLiteApi.ColumnText16(stmt, 0);

                            var preReleaseMetadata = PageMetadata.FactoryPreReleaseMetadata(contentIdentifier, new Guid(uniqueId));
                            var serializedMetadata = preReleaseMetadata.Serialize();
                            db.Execute("UPDATE Page SET SerializedMetadata = ? WHERE UniqueId == ?", serializedMetadata, uniqueId);
                        }
                    }
                    finally
                    {
                        db.Platform.SQLiteApi.Finalize(stmt);
                    }
                });
            });
        }

        /// <summary>
        /// Does nothing for a null page. Otherwise it removes the page's usages from the tracker
        /// when a tracker exists, then clears each button's cached count so no old value remains.
        /// </summary>
        private void RemoveButtonUsagesForPage(Page page)
        {
            if (page == null)
            {
                return;
            }

            _buttonUsageTracker?.RemoveButtonUsages(page);

            // Clear cached count
            foreach (Button button in page.Buttons)
            {
                button.CachedUsageCount = null;
            }
        }

        /// <summary>
        /// True when the given access method differs from the user's configured one, or when the
        /// page set is in search mode.
        /// </summary>
        private bool InferModelingMode(AccessMethodType accessMethod)
        {
            return User.Settings.AccessMethodType != accessMethod || Mode == PageSetMode.Search;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Disposes any context left over from an earlier run before opening a new one. The culture
        /// is the first non-null of the button's, the page's and the page set's; if all three are
        /// null, null is passed on.
        /// </summary>
        private void WillExecuteCommands(IPageSet pageSet, Page page, Button button)
        {
            // Clean up any possible lingering stack if not done already by scenarios executing commands directly from button events
            _commandSequenceStringsExecutionContext?.Dispose();
            _commandSequenceStringsExecutionContext = null;

            // Give priority to button's strings, over page, followed by pageset, and if none exist then default to application.
            var cultureInfo = button?.LanguageModel.CultureInfo ?? page?.LanguageModel.CultureInfo ?? pageSet?.LanguageModel.CultureInfo;

            // The condition passed accepts every culture.
            _commandSequenceStringsExecutionContext = _stringsLocaleUpdater.TryUpdateStringsLocaleInContext(cultureInfo, conditionalCultureInfo => true);
        }

        /// <summary>
        /// Ends the context opened by WillExecuteCommands. Nulling the field stops the next
        /// WillExecuteCommands call from disposing it a second time.
        /// </summary>
        private void DidExecuteCommands()
        {
            _commandSequenceStringsExecutionContext?.Dispose();
            _commandSequenceStringsExecutionContext = null;
        }

        private void OnAccessMethodChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            AccessMethodType = ((IUser)sender).AccessMethodType;
        }

        /// <summary>
        /// A result without highlights restores _prevMode. A result with highlights cancels the
        /// navigator's visit first and then enters search mode. Either way, the user's access
        /// method is then set from settings when the new mode supports it, and to the default value
        /// otherwise.
        /// </summary>
        private void OnSearchResultChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (_inModeChange)
            {
                // Mode change is assumed to have already taken into the acccount 
                // the search result and what mode it was supposed to be and all that
                // mode change business is *not supposed to be interrupted* 
                // ESPECIALLY by a 2nd round of mode change in the middle of a round of mode change
                // => The entire business process must be re-examined and re-designed in its entirety
                // => From the state of mode change and its consistency and robustness should all be managed and handled
                return;
            }

            // Notifications from any sender other than a PageSetSearchEngine are ignored.
            PageSetSearchEngine engine = sender as PageSetSearchEngine;

            if (engine == null)
            {
                return;
            }

            if (engine.SearchResult?.Highlights == null)
            {
                Mode = _prevMode;
            }
            else
            {
                Navigator.CancelVisit();

                // Can ONLY change this here because CancelVisit() has finished doing what it needs to do
                Mode = PageSetMode.Search;
            }

            User.AccessMethodType = this.ModeSupportsAccessMethod() ? User.Settings.AccessMethodType : default(AccessMethodType);
        }
        #endregion

        #region Query/Load

        /// <summary>
        /// Returns null both when no row has this id and when the row's Data is null, so callers
        /// handle a single case.
        /// </summary>
        private PageSetData GetPageSetData(int id)
        {
            var result = this.Execute(db =>
                db.Find<PageSetData>(id));

            return result?.Data != null ? result : null;
        }

        /// <summary>
        /// Non-positive ids return null without running a query. The row is matched on identifier
        /// text formed from SymbolIdentifierPrefix followed by the id. The image returned wraps
        /// DeepCopy of the row that was found.
        /// </summary>
        public IBritezaImage FindEmbeddedSymbol(int librarySymbolId)
        {
            if (librarySymbolId <= 0)
            {
                return null;
            }

            var result = this.Execute(db =>
                db.Query<PageSetData>($"SELECT * FROM {PageSetDataIdentifierCol.TableName} WHERE {PageSetDataIdentifierCol}=\"{LibrarySymbolImageConstants.SymbolIdentifierPrefix + librarySymbolId}\" LIMIT 1").FirstOrDefault());

            if (result == null)
            {
                return null;
            }

            return new PageSetImage(result.DeepCopy<PageSetData>());
        }

        /// <summary>
        /// Same shape as FindEmbeddedSymbol, but it matches the row's id column directly.
        /// Non-positive ids return null without running a query.
        /// </summary>
        public IBritezaImage FindEmbeddedImage(int pageSetDataId)
        {
            if (pageSetDataId <= 0)
            {
                return null;
            }

            var result = this.Execute(db =>
                db.Query<PageSetData>($"SELECT * FROM {PageSetDataIdentifierCol.TableName} WHERE {PageSetDataIdCol}={pageSetDataId}").FirstOrDefault());

            if (result == null)
            {
                return null;
            }

            return new PageSetImage(result.DeepCopy<PageSetData>());
        }

        /// <summary>
        /// A null, empty or whitespace term yields an empty sequence. Otherwise every button whose
        /// trimmed label matches the LIKE pattern, ignoring case, is listed with the highest button
        /// id first. The left outer join keeps buttons that have no embedded image, and for those
        /// PageSetDataId is null. The term is bound as given, so callers add any % wildcards.
        /// </summary>
        public IEnumerable<(int? PageSetDataId, int LibrarySymbolId, string ButtonLabel)> FindEmbeddedImagesOnButtonsWithLabelLike(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return Enumerable.Empty<(int? PageSetDataId, int LibrarySymbolId, string ButtonLabel)>();
            }

            var query = $@"    SELECT
        {PageSetDataIdCol.FullColumnName} AS PageSetDataId,
        {ButtonLibrarySymbolIdCol.FullColumnName} AS LibrarySymbolId,
        {ButtonLabelCol.FullColumnName} AS ButtonLabel
    FROM {ButtonPageSetImageIdCol.TableName} LEFT OUTER JOIN {PageSetDataIdCol.TableName} ON
        {ButtonPageSetImageIdCol.FullColumnName} = {PageSetDataIdCol.FullColumnName}
    WHERE
        TRIM({ButtonLabelCol.FullColumnName}) LIKE ? COLLATE NOCASE
    ORDER BY
        {ButtonIdCol.FullColumnName} DESC;";

            return this.Execute(db =>
                db.Query<ButtonLabelWithPageSetData>(query, searchTerm)
                  .Select(r => (r.PageSetDataId, r.LibrarySymbolId, r.ButtonLabel)));
        }
        
        public bool GetPageIdFromUniqueId(Guid uniqueId, out int pageId)
        {
            // ExecuteScalar yields 0 when no page has this id as text, and 0 is read as not found.
            pageId = this.Execute(db => db.ExecuteScalar<int>($"SELECT {PageIdCol.ColumnName} FROM {PageIdCol.TableName} WHERE {PageUniqueIdCol.ColumnName} = ?", uniqueId.ToString()));
            return pageId != 0;
        }

        public string GetPageName(int pageId)
        {
            // When no page has this id, the scalar result is null.
            return this.Execute(db => db.ExecuteScalar<string>($"SELECT {PageTitleCol.ColumnName} FROM {PageTitleCol.TableName} WHERE {PageIdCol.ColumnName} = ?", pageId));
        }
        #endregion

        #region Change

        /// <summary>
        /// The cache's Get keeps an existing entry rather than replacing it, so the old entry is
        /// removed first; that way the given object becomes the cached one. The navigator then goes
        /// to the page and PageAdded is raised.
        /// </summary>
        public void AddPage(Page page)
        {
            _pagesCache.Remove(page.UniqueId);

            _pagesCache.Get(page.UniqueId, () => page);

            Navigator.GotoPageUniqueId(page.UniqueId, false);
            InvokePageAdded(page);
        }

        /// <summary>
        /// Navigator is null until PrepareForUse has run. The cache entry and the PageRemoved event
        /// are still handled in that case.
        /// </summary>
        public void RemovePage(Page page)
        {
            Navigator?.RemovePage(page);

            _pagesCache.Remove(page.UniqueId);
            InvokePageRemoved(page);
        }

        private void InvokePageAdded(Page page)
        {
            var pageInfo = new PageInfo(page);
            PageAdded?.Invoke(pageInfo);
        }

        private void InvokePageRemoved(Page page)
        {
            var pageInfo = new PageInfo(page);
            PageRemoved?.Invoke(pageInfo);
        }

        #endregion

        #region Access

        private bool IsDefaultHomePageId(Guid uniqueId)
        {
            return _properties.DefaultHomePageUniqueId == uniqueId;
        }

        private bool IsOverriddenHomePageId(Guid uniqueId)
        {
            // Checks the values for every grid size, so a page that overrides any size counts.
            return _properties.OverriddenHomePageUniqueIds.Values.Any(guid => guid == uniqueId);
        }

        private bool IsDynamicHomePage(Guid uniqueId)
        {
            return DynamicHomePageUniqueID == uniqueId;
        }

        /// <summary>
        /// With nothing cached, Equals against a null Guid? is false, so the first call always
        /// clears the cache, raises the change and resets the search index. A later call does this
        /// only when the resolved id differs from the cached page's id.
        /// </summary>
        private void UpdateActiveHomePageIfNecessary(bool clearSearchResult = true)
        {
            var activeHomePageUniqueId = GetActiveHomePageId();
            if (!activeHomePageUniqueId.Equals(_activeHomePage?.UniqueId))
            {
                _activeHomePage = null;
                OnPropertyChanged(nameof(ActiveHomePage));
                SearchEngine.ResetIndex(clearSearchResult);
            }
        }

        /// <summary>
        /// Priority runs from a non-empty DynamicHomePageUniqueID, to an override for the current
        /// GridDimension, to DefaultHomePageUniqueId. For example, with no dynamic id and an
        /// override stored for the current grid size, the override wins.
        /// </summary>
        private Guid GetActiveHomePageId()
        {
            if (!DynamicHomePageUniqueID.Equals(default(Guid)))
            {
                return DynamicHomePageUniqueID;
            }

            if (!_properties.OverriddenHomePageUniqueIds.TryGetValue(_properties.GridDimension, out Guid homePageUniqueId))
            {
                homePageUniqueId = _properties.DefaultHomePageUniqueId;
            }

            return homePageUniqueId;
        }

        /// <summary>
        /// Null and neutral models are ignored. Otherwise the neutral model is updated first, then
        /// the toolbar, the message bar and the content updaters of visible cached pages are moved
        /// to the new language.
        /// </summary>
        private void OnCurrentPageLanguageChanged(ILanguageModel currentPageLanguageModel)
        {
            if (currentPageLanguageModel == null)
            {
                return;
            }

            if (currentPageLanguageModel is NeutralLanguageModel)
            {
                return;
            }

            _updateNeutralLanguageModel(currentPageLanguageModel);
            
            UpdateCurrentToolbarIfNecessary(currentPageLanguageModel.Name);

            MessageBar.LocalizeMessageBar(currentPageLanguageModel.CultureInfo);
            LocalizeContentUpdaters();
        }

        private void LocalizeContentUpdaters()
        {
            // Only localize visible pages.
            foreach(var page in _pagesCache.Values().Where(p => p.Visible))
            {
                page.LocalizeContentUpdaters();
            }
        }

        /// <summary>
        /// The current toolbar is kept when its language matches ignoring case, with a null toolbar
        /// language read as NullLanguage. Otherwise it is hidden, the toolbar for the new language
        /// is fetched or created and shown, and ActiveLanguageModel then follows it. With no
        /// current toolbar, the method goes straight to fetching one.
        /// </summary>
        private void UpdateCurrentToolbarIfNecessary(string currentPageLanguage)
        {            
            if (CurrentToolBar != null)
            {
                var currentLanguage = CurrentToolBar.Language ?? NullLanguage;
                // Toolbar is localized to the current page, no need to update
                if (currentPageLanguage.Equals(currentLanguage, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                CurrentToolBar.Visible = false;
            }

            CurrentToolBar = GetOrCreateToolbarForLanguage(currentPageLanguage);            
            CurrentToolBar.Visible = true;

            // Setting the language model after the toolbar is visible beacuse of a dependency in the charter updata
            ActiveLanguageModel = CurrentToolBar.LanguageModel;
        }
        #endregion

        #region Toolbar

        /// <summary>
        /// Looks for the id first in the per-language map, then in the database by case-insensitive
        /// language, and finally creates and saves a new toolbar page. The id is remembered under
        /// the exact string given. For example, "en" and then "EN" create two map entries that
        /// point at the same page.
        /// </summary>
        public Page GetOrCreateToolbarForLanguage(string language)
        {
            if (!_perLanguageToolBarGuids.TryGetValue(language, out var uniqueId))
            {
                uniqueId = this.Execute(db => db.ExecuteScalar<Guid>($"SELECT {nameof(Page.UniqueId)} FROM {nameof(Page)} WHERE {nameof(Page.PageType)} == {(int)PageType.ToolBar} AND LOWER(Language) == ?", language.ToLower()));

                if (uniqueId.Equals(default(Guid)))
                {
                    // Create a default toolbar alongside the UI language
                    var toolBarPage = FactoryPage(PageType.ToolBar);
                    toolBarPage.Language = language;
                    toolBarPage.Save();
                    uniqueId = toolBarPage.UniqueId;
                }

                _perLanguageToolBarGuids[language] = uniqueId;
            }

            return LoadPage(uniqueId);
        }

        public IEnumerable<Page> GetAllToolBars()
        {
            // Each toolbar row's language, with null mapped to NullLanguage, goes through
            // GetOrCreateToolbarForLanguage, so the pages come from the same map and cache. The
            // Select is deferred, so pages are resolved as the result is enumerated.
            return this.Execute(db =>
                db.Query<MutableTuple<string, Guid>>(
                    $"SELECT {nameof(Page.Language)} AS Item1, {nameof(Page.UniqueId)} AS Item2 FROM {nameof(Page)} WHERE {nameof(Page.PageType)} == {(int) PageType.ToolBar}")).Select(tuple => GetOrCreateToolbarForLanguage(tuple.Item1 ?? NullLanguage));
        }
        #endregion

        #region Overrides

        public IEnumerable<GridDimension> GetGridSizesForHomePageOverride(Guid alternateHomePageUniqueId)
        {
            return GetGridSizesForPageOverride(_properties.OverriddenHomePageUniqueIds, alternateHomePageUniqueId);
        }

        public Guid GetHomePageOverrideForGridSize(GridDimension gridSize)
        {
            return GetPageOverrideForGridSize(_properties.OverriddenHomePageUniqueIds, gridSize);
        }

        /// <summary>
        /// Returns the live dictionary rather than a snapshot, so later Set and Clear calls show
        /// through it.
        /// </summary>
        public IReadOnlyDictionary<GridDimension, Guid> GetHomePageOverrides()
        {
            return _properties.OverriddenHomePageUniqueIds;
        }

        /// <summary>
        /// The properties are saved only when the helper reports a change. SetGridSizePageOverrides
        /// always reports true, even for an empty list.
        /// </summary>
        public void SetGridSizeHomePageOverrides(Guid alternateHomePageUniqueId, IEnumerable<GridDimension> gridSizes)
        {
            if (SetGridSizePageOverrides(_properties.OverriddenHomePageUniqueIds, alternateHomePageUniqueId, gridSizes))
            {
                _properties.Save();
            }
        }

        /// <summary>
        /// Saves only when at least one of the listed grid sizes had an override to remove.
        /// </summary>
        public void ClearHomePageOverrideForGridSizes(IEnumerable<GridDimension> gridSizes)
        {
            if (ClearPageOverrideForGridSizes(_properties.OverriddenHomePageUniqueIds, gridSizes))
            {
                _properties.Save();
            }
        }

        public void ClearHomePageOverrideForPage(Guid alternateHomePageUniqueId)
        {
            if (ClearPageOverrideForPage(_properties.OverriddenHomePageUniqueIds, alternateHomePageUniqueId))
            {
                _properties.Save();
            }
        }

        /// <summary>
        /// Keyboard overrides use the same static helpers as home-page overrides, applied to
        /// OverriddenKeyboardPageUniqueIds.
        /// </summary>
        public IEnumerable<GridDimension> GetGridSizesForKeyboardPageOverride(Guid alternateKeyboardPageUniqueId)
        {
            return GetGridSizesForPageOverride(_properties.OverriddenKeyboardPageUniqueIds, alternateKeyboardPageUniqueId);
        }

        public Guid GetKeyboardPageOverrideForGridSize(GridDimension gridSize)
        {
            return GetPageOverrideForGridSize(_properties.OverriddenKeyboardPageUniqueIds, gridSize);
        }

        public IReadOnlyDictionary<GridDimension, Guid> GetKeyboardPageOverrides()
        {
            return _properties.OverriddenKeyboardPageUniqueIds;
        }

        public void SetGridSizeKeyboardPageOverrides(Guid alternateKeyboardPageUniqueId, IEnumerable<GridDimension> gridSizes)
        {
            if (SetGridSizePageOverrides(_properties.OverriddenKeyboardPageUniqueIds, alternateKeyboardPageUniqueId, gridSizes))
            {
                _properties.Save();
            }
        }

        public void ClearKeyboardPageOverrideForGridSizes(IEnumerable<GridDimension> gridSizes)
        {
            if (ClearPageOverrideForGridSizes(_properties.OverriddenKeyboardPageUniqueIds, gridSizes))
            {
                _properties.Save();
            }
        }

        public void ClearKeyboardPageOverrideForPage(Guid alternateKeyboardPageUniqueId)
        {
            if (ClearPageOverrideForPage(_properties.OverriddenKeyboardPageUniqueIds, alternateKeyboardPageUniqueId))
            {
                _properties.Save();
            }
        }

        /// <summary>
        /// This is a lazy iterator: the dictionary is walked only when the result is enumerated.
        /// Changing the overrides during that enumeration throws.
        /// </summary>
        private static IEnumerable<GridDimension> GetGridSizesForPageOverride(Dictionary<GridDimension, Guid> overrides, Guid alternateHomePageUniqueId)
        {
            foreach (var keyValuePair in overrides)
            {
                if (keyValuePair.Value.Equals(alternateHomePageUniqueId))
                {
                    yield return keyValuePair.Key;
                }
            }
        }

        /// <summary>
        /// Guid.Empty means the grid size has no override.
        /// </summary>
        private static Guid GetPageOverrideForGridSize(Dictionary<GridDimension, Guid> overrides, GridDimension gridSize)
        {
            if (overrides.TryGetValue(gridSize, out Guid overridingPageId))
            {
                return overridingPageId;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// A grid size that is already mapped is moved to the new page. A duplicate size in the
        /// list is simply written again.
        /// </summary>
        private static bool SetGridSizePageOverrides(Dictionary<GridDimension, Guid> overrides, Guid alternateHomePageUniqueId, IEnumerable<GridDimension> gridSizes)
        {
            foreach (var gridSize in gridSizes)
            {
                overrides[gridSize] = alternateHomePageUniqueId;
            }

            return true;
        }

        /// <summary>
        /// Sizes with no override are skipped. cleared becomes true once any removal succeeds.
        /// </summary>
        private static bool ClearPageOverrideForGridSizes(Dictionary<GridDimension, Guid> overrides, IEnumerable<GridDimension> gridSizes)
        {
            bool cleared = false;

            foreach(var gridSize in gridSizes)
            {
                if (overrides.ContainsKey(gridSize))
                {
                    cleared |= overrides.Remove(gridSize);
                }                
            }

            return cleared;
        }

        /// <summary>
        /// Matching keys are collected into a list first, because removing them from the dictionary
        /// while iterating over it would throw.
        /// </summary>
        private static bool ClearPageOverrideForPage(Dictionary<GridDimension, Guid> overrides, Guid alternateHomePageUniqueId)
        {
            var gridSizes = new List<GridDimension>();

            foreach (var keyValuePair in overrides)
            {
                if (keyValuePair.Value.Equals(alternateHomePageUniqueId))
                {
                    gridSizes.Add(keyValuePair.Key);
                }
            }

            return ClearPageOverrideForGridSizes(overrides, gridSizes);
        }
        #endregion

        #region Whiteboard

        /// <summary>
        /// Queries the database for all whiteboards in this pageset and returns them.
        /// </summary>
        /// <returns>An IEnumerable holding this pageset's whiteboards</returns>
        public IEnumerable<Whiteboard> GetWhiteboards()
        {
            // Because this is an iterator, nothing runs until the result is enumerated. Each
            // whiteboard is attached to this page set as it is yielded.
            var whiteboards = Execute(db => db.Table<Whiteboard>());

            foreach (var whiteboard in whiteboards)
            {
                whiteboard.__InternalSetPageSet(this);
                yield return whiteboard;
            }
        }

        /// <summary>
        /// Queries the data base for this whiteboard and returns it
        /// </summary>
        /// <param name="whiteboardUniqueId">The unique identifier for the whiteboard object</param>
        /// <returns>The whiteboard matching this unique identifier as an object</returns>
        private Whiteboard GetWhiteboard(Guid whiteboardUniqueId)
        {
            // Returns null when no whiteboard has this id. A whiteboard that is found is attached
            // to this page set before it is returned.
            var whiteboard = Execute(db => db.Table<Whiteboard>().FirstOrDefault(w => w.UniqueId.Equals(whiteboardUniqueId)));

            if (whiteboard == null)
            {
                return whiteboard;
            }

            whiteboard.__InternalSetPageSet(this);
            return whiteboard;
        }
        #endregion

    }
}
