// Holds a stand-in: the page set migrators past schema 1.8 (their schema changes are not in the first commit): an older page set stops at 1.8.
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Briteza.DataStructures;

namespace Snap.Core.EntityModel
{
    public partial class PageSet
    {
        #region PageSetDbMigrator_1_2 ...

        /// <summary>
        /// Migrates the pageset to the new grid and scene visibility properties per page.
        /// </summary>
        private partial class PageSetDbMigrator_1_2 : Migration.TransactMigratorBase
        {
            /// <inheritdoc />
            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Grid and scene visibility properties for the pageset.
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "GridVisible", "integer", 0);
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "SceneVisible", "integer", 0);
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "GridMarginFactor", "float", 12.0f);
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "LinkIndicatorStyle", "integer", 1);

                // Per-page grid and preview visibility properties.
                Migration.AddColumnIfNotExists(db, "Page", "GridVisible", "integer");
                Migration.AddColumnIfNotExists(db, "Page", "SceneVisible", "integer");

                // Whiteboard
                var text =
                    string.Join(
                        "\n",
                        "CREATE TABLE IF NOT EXISTS Whiteboard(",
                        "Id integer primary key autoincrement not null ,",
                        "UniqueId varchar(36) not null ,",
                        "ThumbnailImageId integer )");

                // CREATE TABLE IF NOT EXISTS leaves an existing Whiteboard table as it is, so its
                // columns are not checked against this definition.
                db.Execute(text);
                // The unique index makes any insert or update that would give two whiteboards the
                // same UniqueId fail.
                db.Execute("CREATE UNIQUE INDEX Whiteboard_UniqueId on Whiteboard(UniqueId)");

                text =
                    string.Join(
                        "\n",
                        "CREATE TABLE IF NOT EXISTS WhiteboardImage(",
                        "Id integer primary key autoincrement not null ,",
                        "UniqueId varchar(36) not null ,",
                        "ScaleX float ,",
                        "ScaleY float ,",
                        "PositionX float ,",
                        "PositionY float ,",
                        "Rotation float ,",
                        "PageSetImageId integer ,",
                        "WhiteboardId integer )");

                // WhiteboardImage keeps its own UniqueId and holds the two Id columns
                // PageSetImageId and WhiteboardId.
                db.Execute(text);
                // Unique, like the Whiteboard index, so two images can never share a UniqueId.
                db.Execute("CREATE UNIQUE INDEX WhiteboardImage_UniqueId on WhiteboardImage(UniqueId)");
                // Non-unique, so many whiteboard images may point at the same PageSetImageId.
                db.Execute("CREATE INDEX WhiteboardImage_PageSetImageId on WhiteboardImage(PageSetImageId)");
                // Non-unique as well, since one whiteboard can hold any number of images.
                db.Execute("CREATE INDEX WhiteboardImage_WhiteboardId on WhiteboardImage(WhiteboardId)");

                text =
                    string.Join(
                        "\n",
                        "CREATE TABLE IF NOT EXISTS WhiteboardDoodlePath(",
                        "Id integer primary key autoincrement not null ,",
                        "ScaleX float ,",
                        "ScaleY float ,",
                        "PositionX float ,",
                        "PositionY float ,",
                        "Rotation float ,",
                        "SerializedPath varchar ,",
                        "SerializedPaint varchar ,",
                        "WhiteboardId integer )");

                // WhiteboardDoodlePath has no UniqueId column, so rows are told apart only by
                // their autoincrement Id and get no unique index.
                db.Execute(text);
                // Only WhiteboardId is indexed here, because the table has no other Id column.
                db.Execute("CREATE INDEX WhiteboardDoodlePath_WhiteboardId on WhiteboardDoodlePath(WhiteboardId)");
            }
        }

        #endregion
        
        #region PageSetDbMigrator_1_4 ... Adding button usage data

        /// <summary>
        /// Creates the button usage tables, then gives every button that lacks a UniqueId a
        /// deterministic one.
        /// </summary>
        private class PageSetDbMigrator_1_4 : Migration.TransactMigratorBase   
        {
            /// <summary>
            /// Each step's OutputVersion is the next step's InputVersion: V1_4 here is the
            /// InputVersion of PageSetDbMigrator_1_5.
            /// </summary>
            public override Version InputVersion => Snap.Core.EntityModel.PageSet.V1_3;
            public override Version OutputVersion => Snap.Core.EntityModel.PageSet.V1_4;

            /// <summary>
            /// Table creation comes first, and the UniqueId backfill runs last in the same
            /// transaction.
            /// </summary>
            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Logger usage tables
                var text =
                    string.Join(
                        "\n",
                        "CREATE TABLE IF NOT EXISTS ButtonUsage(",
                        "Id integer primary key autoincrement not null ,",
                        "Timestamp bigint ,",
                        "ButtonUniqueId varchar(36) ,",
                        "Modeling integer ,",
                        "AccessMethod integer ,",
                        "BlockId integer )");

                // ButtonUsage rows point at a button by its UniqueId string, not its Id, which is
                // why buttons need stable UniqueIds.
                db.Execute(text);
                // Non-unique, since a button gets one usage row per recorded press.
                db.Execute("CREATE INDEX ButtonUsage_ButtonUniqueId on ButtonUsage(ButtonUniqueId)");
                // Non-unique, since one ButtonUsageBlock groups many ButtonUsage rows.
                db.Execute("CREATE INDEX ButtonUsage_BlockId on ButtonUsage(BlockId)");

                text =
                    string.Join(
                        "\n",
                        "CREATE TABLE IF NOT EXISTS ButtonUsageBlock(",
                        "Id integer primary key autoincrement not null ,",
                        "UniqueId varchar(36) ,",
                        "StartTime bigint ,",
                        "Timestamp bigint ,",
                        "SyncHash integer )");

                db.Execute(text);
                // UniqueId is nullable here, and the unique index applies only to the non-null
                // values.
                db.Execute("CREATE UNIQUE INDEX ButtonUsageBlock_UniqueId on ButtonUsageBlock(UniqueId)");

                //We have to replace the button UniqueId's with a deterministic guid, because they changed when the pageset was re-built.
                PopulateMissingButtonGuidsWithDeterministicGuid(db);
            }

            /// <summary>
            /// If there are any buttons which do not have a UniqueId, we will update them with a
            /// deterministic UniqueId. The Id will be based on the page's UniqueId and the button's grid position
            /// in the page layout with the highest layout setting.
            /// </summary>
            private static void PopulateMissingButtonGuidsWithDeterministicGuid(SQLiteConnection db)
            {
                // One MD5 instance is made up front and passed to every GenerateButtonHashGuid
                // call, so all rows share the same hasher. It is created before the early exit, so
                // it exists even when no button needs a UniqueId.
                var md5 = System.Security.Cryptography.MD5.Create();

                //Early exit if there's no buttons which need to be updated.
                if (!db.Query<GenericObjectWrapper<int>>(
                        $"SELECT Id as Item FROM Button WHERE UniqueId=\"{Guid.Empty}\" OR UniqueId IS NULL").Any())
                    return;

                //Get all of the information needed for the buttons.
                var toBeProcessed = $@"WITH SelectedPageLayouts AS
(
SELECT PageLayout.PageId AS PageId, PageLayout.Id AS MaxPageLayoutId, MAX(PageLayout.PageLayoutSetting) AS MaxPageLayoutSetting
FROM PageLayout
GROUP BY PageLayout.PageId
)
SELECT Button.Id AS Item1, Page.UniqueId AS Item2, ButtonPlacement.GridPosition AS Item3
FROM Button
INNER JOIN SelectedPageLayouts ON Button.PageId = SelectedPageLayouts.PageId
INNER JOIN ButtonPlacement ON ButtonPlacement.ButtonId = Button.Id AND ButtonPlacement.PageLayoutId = SelectedPageLayouts.MaxPageLayoutId
INNER JOIN Page ON Page.Id = Button.PageId
WHERE Button.UniqueId IS NULL OR Button.UniqueId = '{Guid.Empty}'";

                // In the CTE, SQLite takes the bare PageLayout.Id from the row that holds
                // MAX(PageLayoutSetting). A page with layouts Id 10 (setting 2) and Id 11 (setting
                // 5) therefore yields MaxPageLayoutId 11. Buttons with no ButtonPlacement in that
                // layout drop out of the inner join and keep their empty UniqueId. ToList finishes
                // hashing every row before the first UPDATE runs.
                var converted =
                    db.Query<MutableTuple<int, Guid, GridPosition>>(toBeProcessed)
                        .Select(mt => new Tuple<int, string>(
                            mt.Item1,
                            PageSetUtilities.GenerateButtonHashGuid(mt.Item2, mt.Item3, md5).ToString()))
                        .ToList();
                
                // The UPDATE is compiled once and reused for every button, rebinding its two
                // parameters each time.
                var updateStatement =
                    db.Platform.SQLiteApi.Prepare2(
                        db.Handle,
                        $"UPDATE Button SET UniqueId = ? WHERE Id = ?");

                // An IntPtr of -1 as the destructor argument matches SQLite's SQLITE_TRANSIENT
                // marker for bound text.
                var negativeOne = new IntPtr(-1);

                // The null check sits before the try, so the finally block never passes a null
                // statement to Finalize.
                if (updateStatement == null)
                    throw new Exception("Failed to prepare updateStatement in PopulateMissingButtonGuidsWithDeterministicGuid");

                try
                {
                    // Tuple<int,string> deconstructs into the button Id and the guid string built
                    // above.
                    foreach (var (buttonId, guid) in converted)
                    {
                        // Parameter 1 is the guid text; a length of -1 tells SQLite to read up to
                        // the string's terminator.
                        db.Platform.SQLiteApi.BindText16(updateStatement, 1, guid, -1, negativeOne);
                        db.Platform.SQLiteApi.BindInt(updateStatement, 2, buttonId);
                        // Step runs the UPDATE for one button. Reset returns the statement to its
                        // ready state so the next iteration can bind new values.
                        db.Platform.SQLiteApi.Step(updateStatement);
                        db.Platform.SQLiteApi.Reset(updateStatement);
                    }
                }
                finally { db.Platform.SQLiteApi.Finalize(updateStatement); }
            }
        }

        #endregion

        #region PageSetDbMigrator_1_5 ... Takes care of offscreen button 1 and 2 commands

        /// <summary>
        /// Adds three nullable varchar columns to PageSetProperties without changing any existing
        /// data.
        /// </summary>
        private class PageSetDbMigrator_1_5 : Migration.TransactMigratorBase
        {
            public override Version InputVersion => Snap.Core.EntityModel.PageSet.V1_4;
            public override Version OutputVersion => Snap.Core.EntityModel.PageSet.V1_5;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // No value argument is given, unlike the 1.2 columns, and all three are read back
                // by name when 1.6 rebuilds the table.
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "SerializedOffscreenButton1Commands", "varchar");
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "SerializedOffscreenButton2Commands", "varchar");
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "ToolBarGridDimension", "varchar");
            }
        }

        #endregion

        #region PageSetDbMigrator_1_6 ... Adds PreferNavigationButtons, Normalizes toolbar location

        /// <summary>
        /// Adds PreferNavigationButtons and rebuilds PageSetProperties so that ToolBarVisible
        /// becomes ToolbarLocation.
        /// </summary>
        private class PageSetDbMigrator_1_6 : Migration.TransactMigratorBase
        {
            public override Version InputVersion => Snap.Core.EntityModel.PageSet.V1_5;
            public override Version OutputVersion => Snap.Core.EntityModel.PageSet.V1_6;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // This must run before MigrateToolbarVisible, whose INSERT ... SELECT reads
                // PreferNavigationButtons from the old table. In the reverse order, the SELECT
                // would fail on a table without that column.
                MigratePreferNavigationButtons(db);
                MigrateToolbarVisible(db);
            }

            private static void MigratePreferNavigationButtons(SQLiteConnection db)
            {
                // Column creation is idempotent, so an existing PreferNavigationButtons value
                // survives the check below.
                Migration.AddColumnIfNotExists(db, "PageSetProperties", "PreferNavigationButtons", "integer");

                // Don't update navigation preference if it was already set.
                var prefersButtonNavigation = db.ExecuteScalar<bool?>($"SELECT PreferNavigationButtons FROM PageSetProperties");
                // ExecuteScalar reads the first PageSetProperties row. A stored 0 or 1 is left
                // alone, and nothing is written when _migrationUser is null.
                if (_migrationUser != null &&
                    prefersButtonNavigation == null)
                {
                    // The UPDATE has no WHERE clause, so every row gets the value. For example,
                    // UseButtonNavigation true writes 1.
                    db.Execute(
                        $"UPDATE PageSetProperties SET PreferNavigationButtons = {(_migrationUser.Settings.UseButtonNavigation ? 1 : 0)}");
                }
            }

            /// <summary>
            /// Re-creates the PageSetProperties table, replacing the old ToolBarVisible column with ToolbarLocation and copying its values over.
            /// </summary>
            private static void MigrateToolbarVisible(SQLiteConnection db)
            {
                // Renaming first frees the name PageSetProperties for the new table, while the old
                // rows stay in PageSetPropertiesTemp until they are copied.
                db.Execute("ALTER TABLE PageSetProperties RENAME TO PageSetPropertiesTemp");
                // The new schema repeats every column added by steps 1.2 through 1.6, drops
                // ToolBarVisible and adds ToolbarLocation with default 1.
                var text =
                    string.Join(
                        "\n",
                        "CREATE TABLE PageSetProperties(",
                        "Id integer primary key,",
                        "ContentIdentifier varchar,",
                        "ContentVersion varchar,",
                        "SchemaVersion varchar,",
                        "UniqueId varchar(36),",
                        "Language varchar,",
                        "Timestamp bigint,",
                        "SyncHash integer,",
                        "DefaultHomePageUniqueId varchar(36),",
                        "SerializedHomePageUniqueIdOverrides BLOB,",
                        "DefaultKeyboardPageUniqueId varchar(36),",
                        "SerializedKeyboardPageUniqueIdOverrides BLOB,",
                        "ToolBarUniqueId varchar(36),",
                        "DashboardUniqueId varchar(36),",
                        "MessageBarUniqueId varchar(36),",
                        "MessageBarVisible integer,",
                        "FriendlyName varchar,",
                        "Description varchar,",
                        "IconImageId integer,",
                        "SerializedPreferredGridDimensions varchar,",
                        "GridDimension varchar,",
                        "SmartSymLayout integer,",
                        "FontFamily varchar,",
                        "FontSize float,",
                        "FontStyle int,",
                        "PageBackgroundColor integer,",
                        "MessageBarBackgroundColor integer,",
                        "ToolBarBackgroundColor integer,",
                        "MessageWindowTextColor integer,",
                        "MessageWindowFontSize float,",
                        "GridVisible integer,",
                        "SceneVisible integer,",
                        "GridMarginFactor float default(12.0),",
                        "LinkIndicatorStyle integer default(1),",
                        "SerializedOffscreenButton1Commands varchar,",
                        "SerializedOffscreenButton2Commands varchar,",
                        "ToolBarGridDimension varchar,",
                        "ToolbarLocation integer default(1),",
                        "PreferNavigationButtons integer)"
                    );

                db.Execute(text);

                // The insert and select lists pair up by position, so ToolBarVisible lands in
                // ToolBarLocation. SQLite identifiers are case-insensitive, so that name matches
                // the ToolbarLocation column. A row with ToolBarVisible 0 gets ToolbarLocation 0,
                // and 1 gets 1. An explicit NULL from the SELECT is stored as NULL rather than
                // taking default(1).
                text =
                    string.Join(
                        "\n",
                        "INSERT INTO PageSetProperties(",
                            "Id,",
                            "ContentIdentifier,",
                            "ContentVersion,",
                            "SchemaVersion,",
                            "UniqueId,",
                            "Language,",
                            "Timestamp,",
                            "SyncHash,",
                            "DefaultHomePageUniqueId,",
                            "SerializedHomePageUniqueIdOverrides,", 
                            "DefaultKeyboardPageUniqueId,",
                            "SerializedKeyboardPageUniqueIdOverrides,",
                            "ToolBarUniqueId,",
                            "DashboardUniqueId,",
                            "MessageBarUniqueId,",
                            "MessageBarVisible,",
                            "FriendlyName,",
                            "Description,",
                            "IconImageId,",
                            "SerializedPreferredGridDimensions,",
                            "GridDimension,",
                            "SmartSymLayout,",
                            "FontFamily,",
                            "FontSize,",
                            "FontStyle,",
                            "PageBackgroundColor,",
                            "MessageBarBackgroundColor,",
                            "ToolBarBackgroundColor,",
                            "MessageWindowTextColor,",
                            "MessageWindowFontSize,",
                            "GridVisible,",
                            "SceneVisible,",
                            "GridMarginFactor,", 
                            "LinkIndicatorStyle,",
                            "SerializedOffscreenButton1Commands,",
                            "SerializedOffscreenButton2Commands,",
                            "ToolBarGridDimension,", 
                            "ToolBarLocation,", 
                            "PreferNavigationButtons) ",
                        "SELECT ", 
                            "Id,",
                            "ContentIdentifier,",
                            "ContentVersion,",
                            "SchemaVersion,",
                            "UniqueId,",
                            "Language,",
                            "Timestamp,",
                            "SyncHash,",
                            "DefaultHomePageUniqueId,",
                            "SerializedHomePageUniqueIdOverrides,", 
                            "DefaultKeyboardPageUniqueId,",
                            "SerializedKeyboardPageUniqueIdOverrides,",
                            "ToolBarUniqueId,",
                            "DashboardUniqueId,",
                            "MessageBarUniqueId,",
                            "MessageBarVisible,",
                            "FriendlyName,",
                            "Description,",
                            "IconImageId,",
                            "SerializedPreferredGridDimensions,",
                            "GridDimension,",
                            "SmartSymLayout,",
                            "FontFamily,",
                            "FontSize,",
                            "FontStyle,",
                            "PageBackgroundColor,",
                            "MessageBarBackgroundColor,",
                            "ToolBarBackgroundColor,",
                            "MessageWindowTextColor,",
                            "MessageWindowFontSize,",
                            "GridVisible,",
                            "SceneVisible,",
                            "GridMarginFactor,", 
                            "LinkIndicatorStyle,",
                            "SerializedOffscreenButton1Commands,",
                            "SerializedOffscreenButton2Commands,",
                            "ToolBarGridDimension,",
                            "ToolBarVisible,", 
                            "PreferNavigationButtons ",
                        "FROM PageSetPropertiesTemp");

                // Id is copied as well, so every PageSetProperties row keeps its original Id.
                db.Execute(text);
                // The temp table is dropped only after the copy has succeeded, so the data exists
                // in at least one table at every point.
                db.Execute("DROP TABLE PageSetPropertiesTemp;");
            }
        }

        #endregion

        #region [PageSetDbMigrator_1_7] Separate Button Content types to have more than one active at a time.

        /// <summary>
        /// Splits button content into ContentType plus the new ActiveContentType column, and
        /// rewrites command sequences to match.
        /// </summary>
        private class PageSetDbMigrator_1_7 : Migration.TransactMigratorBase
        {
            private readonly ILogger<PageSetDbMigrator_1_7> _logger;

            public PageSetDbMigrator_1_7()
            {
                // The logger comes from CoreIoc.Provider at construction, so CoreIoc must be able
                // to resolve the logger before this migrator is created.
                _logger = CoreIoc.Provider.Resolve<ILogger<PageSetDbMigrator_1_7>>();
            }
            
            public override Version InputVersion => Snap.Core.EntityModel.PageSet.V1_6;
            public override Version OutputVersion => Snap.Core.EntityModel.PageSet.V1_7;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // All of this step's work is in MigrateButtonTypes, which may return early without
                // error.
                MigrateButtonTypes(db);
            }

            private void MigrateButtonTypes(SQLiteConnection db)
            {
                // The && short-circuits, so the ActiveContentType query runs only once the column
                // is known to exist; querying a missing column would throw. Any non-null
                // ActiveContentType is taken to mean this step already ran.
                if (Migration.DoesColumnExist(db, "Button", "ActiveContentType") &&
                    db.Query<GenericObjectWrapper<int>>("SELECT Button.Id AS Item FROM Button WHERE Button.ActiveContentType IS NOT NULL").Any())
                {
                    // Breaks into the debugger before logging, so a rerun is noticed during
                    // development.
                    Debugger.Break();
                    _logger.LogError(
                        "An attempt was made to run MigrateButtonTypes after it has already been run. Returning.");
                    // Returning here, rather than throwing, lets the step finish normally with the
                    // data unchanged.
                    return;
                }


                // ButtonContentType.None is cast to int and passed as the value argument for the
                // new column.
                Migration.AddColumnIfNotExists(db, "Button", "ActiveContentType", "int", (int)ButtonContentType.None);

                // Runs before SetSpeakingStateActiveContentTypeForButtonsWithCommand. Once the
                // ContentType 3 buttons have an empty values list, their sequences can no longer
                // match the one-entry $type 8 string searched for there.
                const string speakingStateButtonCommandsUpdate =
                    "UPDATE CommandSequence SET SerializedCommands = \"{\"\"$type\"\":\"\"1\"\",\"\"$values\"\":[]}\" " +
                    "WHERE ButtonId IN " +
                    "(SELECT Id FROM Button WHERE ContentType == 3)";
                
                db.Execute(speakingStateButtonCommandsUpdate);
                
                // Clear the command flags as Speak When Button Pressed to avoid weird issues.
                db.Execute("UPDATE Button SET CommandFlags = 0 WHERE ContentType == 3");

                // ActiveContentType is filled from the old ContentType before the final UPDATE
                // folds 7 into 6. Doing it afterwards would lose the 6 versus 7 distinction.
                db.Execute("UPDATE Button SET ActiveContentType = 1 WHERE ContentType == 6");
                db.Execute("UPDATE Button SET ActiveContentType = 2 WHERE ContentType == 7");

                // This runs after the 6/7 assignments, so a ContentType 6 or 7 button whose
                // commands equal the $type 8 string ends with ActiveContentType 12.
                SetSpeakingStateActiveContentTypeForButtonsWithCommand(db);

                // Update buttons which were Text on Press (6)
                foreach (var buttonWrapper in db.Query<GenericObjectWrapper<int>>(
                    "SELECT Id AS Item FROM Button WHERE ContentType == 6"))
                {
                    // The button Id list is fixed by this query, which runs before the final
                    // ContentType rewrite.
                    var buttonId = buttonWrapper.Item;

                    // Each former Text on Press button gets the one-entry $type 43 list, written
                    // with update set to true.
                    PageSet.SetCommandsForButton(db, buttonId,
                        "{\"$type\":\"1\",\"$values\":[{\"$type\":\"43\"}]}",
                        update:true);
                }

                // Update buttons which were Speak on Press (7) - to Text on Press (6)
                foreach (var buttonWrapper in  db.Query<GenericObjectWrapper<int>>(
                    "SELECT Id AS Item FROM Button WHERE ContentType == 7"))
                {
                    // Selected while ContentType is still 7, so these are exactly the former Speak
                    // on Press buttons.
                    var buttonId = buttonWrapper.Item;

                    // Example: a ContentType 7 button gets ActiveContentType 2, then this $type 30
                    // list, then ContentType 6.
                    PageSet.SetCommandsForButton(db, buttonId,
                        "{\"$type\":\"1\",\"$values\":[{\"$type\":\"30\"}]}",
                        update:true);
                }


                // Runs last, because the loops above select by the old values 6 and 7. ContentType
                // 0 buttons also become 6 but keep the ActiveContentType set when the column was
                // added.
                db.Execute("UPDATE Button SET ContentType = 6 WHERE ContentType == 0 OR ContentType == 7");
            }

            /// <summary>
            /// A single UPDATE marks every button whose command sequence text equals the bound
            /// string exactly. Any other spacing or extra entries do not match.
            /// </summary>
            private static void SetSpeakingStateActiveContentTypeForButtonsWithCommand(SQLiteConnection db)
            {
                var query = @"UPDATE Button SET ActiveContentType = 12 WHERE Id IN 
(SELECT Button.Id FROM Button 
JOIN CommandSequence ON Button.Id == CommandSequence.ButtonId 
WHERE CommandSequence.SerializedCommands == ?)";
                
                // The JSON is bound as a parameter rather than placed in the SQL text, so its
                // double quotes need no escaping.
                var statement = db.Platform.SQLiteApi.Prepare2(db.Handle, query);

                try
                {
                    // The string is bound with SQLite's transient marker -1 and a length of -1,
                    // read up to the terminator.
                    db.Platform.SQLiteApi.BindText16(statement, 1, "{\"$type\":\"1\",\"$values\":[{\"$type\":\"8\"}]}", -1, new IntPtr(-1));

                    // One Step is enough, since the UPDATE returns no rows and changes all
                    // matching buttons at once.
                    db.Platform.SQLiteApi.Step(statement);
                }
                finally { db.Platform.SQLiteApi.Finalize(statement); }
            }
        }

        #endregion

        #region [1.8] Add GridSpan property to ButtonPlacement

        /// <summary>
        /// Adds the GridSpan property to migrated PageSets.
        /// </summary>
        private partial class PageSetDbMigrator_1_8 : Migration.TransactMigratorBase
        {
            /// <summary>
            /// Moves a V1_7 page set to V1_8; the same version is the InputVersion of
            /// PageSetDbMigrator_1_9.
            /// </summary>
            public override Version InputVersion => Snap.Core.EntityModel.PageSet.V1_7;
            public override Version OutputVersion => Snap.Core.EntityModel.PageSet.V1_8;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // GridSpan is added as varchar with the value argument "1,1" and the extra true
                // flag.
                Migration.AddColumnIfNotExists(db, "ButtonPlacement", "GridSpan", "varchar", "1,1", true);

                // MigrateMessageBar always throws NotSupportedException, so this step never
                // completes after the column is added.
                MigrateMessageBar(db);
            }
        }

        #endregion

        #region [1.9 - 2.0] Steps whose schema changes this build does not hold

        /// <summary>
        /// Stands for a schema step from 1.8 up to 2.0 (the move from ButtonPlacement to element
        /// placements and references) whose changes are not part of this build. It fails, so the
        /// transaction rolls back and the page set stays at its old version instead of being
        /// stamped with a version whose tables it lacks.
        /// </summary>
        private abstract class UnavailablePageSetDbMigrator : Migration.TransactMigratorBase
        {
            /// <summary>
            /// Subclasses supply only InputVersion and OutputVersion and inherit this body, which
            /// throws on every call.
            /// </summary>
            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // The message formats the concrete subclass's versions, so PageSetDbMigrator_1_10
                // reports V1_9 and V1_10.
                throw new NotSupportedException($"Page sets of schema version {InputVersion} cannot be migrated to {OutputVersion} by this build.");
            }
        }

        /// <summary>
        /// Links V1_8 to V1_9, continuing on from the OutputVersion of PageSetDbMigrator_1_8.
        /// </summary>
        private class PageSetDbMigrator_1_9 : UnavailablePageSetDbMigrator
        {
            public override Version InputVersion => V1_8;
            public override Version OutputVersion => V1_9;
        }

        /// <summary>
        /// Links V1_9 to V1_10 and throws like its base.
        /// </summary>
        private class PageSetDbMigrator_1_10 : UnavailablePageSetDbMigrator
        {
            public override Version InputVersion => V1_9;
            public override Version OutputVersion => V1_10;
        }

        /// <summary>
        /// Links V1_10 to V1_11 and throws like its base.
        /// </summary>
        private class PageSetDbMigrator_1_11 : UnavailablePageSetDbMigrator
        {
            public override Version InputVersion => V1_10;
            public override Version OutputVersion => V1_11;
        }

        /// <summary>
        /// Links V1_11 to V1_12 and throws like its base.
        /// </summary>
        private class PageSetDbMigrator_1_12 : UnavailablePageSetDbMigrator
        {
            public override Version InputVersion => V1_11;
            public override Version OutputVersion => V1_12;
        }

        /// <summary>
        /// Starts at V1_14 and ends at V2_0. Like the other subclasses, it supplies only versions
        /// and throws in MigrateInTransaction.
        /// </summary>
        private class PageSetDbMigrator_2_0 : UnavailablePageSetDbMigrator
        {
            public override Version InputVersion => V1_14;
            public override Version OutputVersion => V2_0;
        }

        /// <summary>
        /// The 1.8 step's message bar conversion, which is not part of this build either; it fails
        /// like the steps above, so a 1.7 page set is left unchanged.
        /// </summary>
        private static void MigrateMessageBar(SQLiteConnection db)
        {
            // Throws unconditionally, and its only caller in this code is
            // PageSetDbMigrator_1_8.MigrateInTransaction.
            throw new NotSupportedException("The 1.8 message bar migration is not part of this build.");
        }

        #endregion
    }
}
