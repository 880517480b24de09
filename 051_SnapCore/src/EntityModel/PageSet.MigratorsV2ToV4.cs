/*
 * Upgrades a page-set SQLite database and its stored data one version step at a time. Each private
 * nested migrator names an input and output version and does its work in MigrateInTransaction.
 * Most steps add columns through AddColumnIfNotExists with a default, some create tables or
 * indexes, and one rebuilds VocabList to drop columns. The command-sequence steps pick candidate
 * rows with a LIKE filter, parse each row's JSON, edit commands in its $values array, and write
 * changed rows back through one prepared UPDATE. A nested ChangeSet type opens a database that
 * must be a change set and exposes its target page set identifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using SQLite.Net;
using SQLite.Net.Attributes;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.Services;
using Snap.Core.Sync;
using static Snap.Core.Sync.ClientCentricSyncModel;
using Snap.Core.Sync.Impl;

using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

using Snap.Core.Commands;
using Snap.Core.Ioc;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using SQLite.Net.Migration;
using Result = SQLite.Net.Interop.Result;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// An editable PageSet authoring model object.
    /// </summary>
    public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet
    {
        #region Database Migrations

        /// <summary>
        /// Adds nullable sound metadata columns to Button, ElementReference and ScanGroup. Existing
        /// rows get null in each new column.
        /// </summary>
        private class PageSetDbMigrator_2_1 : TransactMigratorBase
        {
            public override Version InputVersion => V2_0;
            public override Version OutputVersion => V2_1;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "Button", "SerializedMessageSoundMetadata", "varchar", null);
                AddColumnIfNotExists(db, "ElementReference", "SerializedAudioCueSoundMetadata", "varchar", null);
                AddColumnIfNotExists(db, "ScanGroup", "SerializedAudioCueSoundMetadata", "varchar", null);
            }
        }

        /// <summary>
        /// Adds Page.SerializedMetadata and fills it for every existing page from the page set's
        /// content identifier and the page's own UniqueId.
        /// </summary>
        private class PageSetDbMigrator_2_2 : TransactMigratorBase
        {
            public override Version InputVersion => V2_1;
            public override Version OutputVersion => V2_2;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "Page", "SerializedMetadata", "varchar", null);

                // ExecuteScalar takes ContentIdentifier from the first PageSetProperties row, and
                // that one value is used for every page.
                var contentIdentifier = db.ExecuteScalar<string>(
                    "SELECT ContentIdentifier FROM PageSetProperties");

                // Page_2_1 maps only the two columns this step needs, so the query works whatever
                // other columns Page has at this version.
                var pages = db.Query<Page_2_1>("SELECT Page.Id, Page.UniqueId FROM Page");

                // An empty result does not reach this return; it falls through the foreach and
                // makes no updates.
                if (pages == null)
                    return;

                foreach (var page in pages)
                {
                    var pageMetadata = PageMetadata.Factory(contentIdentifier, page.UniqueId);

                    var serialized = pageMetadata.Serialize();

                    // Each page is written by Id with its own statement, so a page set with n
                    // pages runs n UPDATEs inside the one transaction.
                    db.Execute("UPDATE Page SET SerializedMetadata = ? WHERE Id == ?", serialized, page.Id);
                }
            }

            /// <summary>
            /// Minimal row shape for the query above. Its property names must match the selected
            /// column names for SQLite.Net to fill them.
            /// </summary>
            private class Page_2_1
            {
                public int Id { get; set; }
                public Guid UniqueId { get; set; }
            }
        }

        /// <summary>
        /// Adds the message window font family column, giving existing rows "Cambridge" through the
        /// column default.
        /// </summary>
        private class PageSetDbMigrator_2_3 : TransactMigratorBase
        {
            public override Version InputVersion => V2_2;
            public override Version OutputVersion => V2_3;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "PageSetProperties", "MessageWindowFontFamily", "varchar", "Cambridge");
            }
        }

        /// <summary>
        /// Adds MessageWindowBackgroundColor, with -1 passed as the value for existing rows.
        /// </summary>
        private class PageSetDbMigrator_3_0 : TransactMigratorBase
        {
            public override Version InputVersion => V2_3;
            public override Version OutputVersion => V3_0;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "PageSetProperties", "MessageWindowBackgroundColor", "integer", -1);
            }
        }

        /// <summary>
        /// Adds MessageWindowHighlightColor, with -256 passed as the value for existing rows.
        /// </summary>
        private class PageSetDbMigrator_3_2 : TransactMigratorBase
        {
            public override Version InputVersion => V3_1;
            public override Version OutputVersion => V3_2;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "PageSetProperties", "MessageWindowHighlightColor", "integer", -256);
            }
        }

        /// <summary>
        /// Adds the access setting overrides column to ElementReference, null for existing rows.
        /// </summary>
        private class PageSetDbMigrator_3_6 : TransactMigratorBase
        {
            public override Version InputVersion => V3_5;
            public override Version OutputVersion => V3_6;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "ElementReference", "SerializedAccessSettingOverrides", "varchar", null);
            }
        }

        /// <summary>
        /// Adds symbol colour columns to PageSetProperties, Page and Button, then creates
        /// SymbolColorData with an index on Identifier. The SymbolColorDataId columns start at 0.
        /// </summary>
        private class PageSetDbMigrator_3_9 : TransactMigratorBase
        {
            public override Version InputVersion => V3_8;
            public override Version OutputVersion => V3_9;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "PageSetProperties", "SerializedSymbolPersonColors", "varchar", null);

                AddColumnIfNotExists(db, "Page", "SerializedSymbolPersonColors", "varchar", null);
                AddColumnIfNotExists(db, "Page", "SymbolColorDataId", "integer", 0);

                AddColumnIfNotExists(db, "Button", "SymbolColorDataId", "integer", 0);

                // Combine joins the fragments with newlines into one CREATE TABLE statement. It
                // has no IF NOT EXISTS, so it fails if SymbolColorData already exists.
                var sql = new[]
                {
                    "CREATE TABLE SymbolColorData(",
                    "Id integer primary key autoincrement not null,",
                    "Identifier varchar,",
                    "SerializedFromColors varchar,",
                    "SerializedToColors varchar )",
                }.Combine("\n");
                db.Execute(sql);

                // The index must be created after the table above because it refers to it.
                db.Execute("CREATE INDEX SymbolColorData_Identifier on SymbolColorData(Identifier)");
            }
        }

        /// <summary>
        /// Adds the vocab planner, automorphing, capability and configuration columns, then creates
        /// VocabList and VocabListEntry.
        /// </summary>
        private class PageSetDbMigrator_4_0 : TransactMigratorBase
        {
            public override Version InputVersion => V3_9;
            public override Version OutputVersion => V4_0;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                AddColumnIfNotExists(db, "PageSetProperties", "VocabPlannerEnabled", "integer", 0);
                // The default is Guid.Empty in its 36-character text form, which fits the declared
                // varchar(36).
                AddColumnIfNotExists(db, "PageSetProperties", "VocabPlannerCurrentListUniqueId", "varchar(36)",
                    Guid.Empty.ToString());
                AddColumnIfNotExists(db, "PageSetProperties", "AutomorphingModel", "integer", 0);
                // Default 0xff is 255, which sets only the low eight flag bits. The 4.4 step tests
                // bit 256, so this default leaves that bit clear.
                AddColumnIfNotExists(db, "PageSetProperties", "CapabilityFlags", "integer", 0xff);
                AddColumnIfNotExists(db, "PageSetProperties", "SerializedConfigurationInfo", "varchar", string.Empty);
                AddColumnIfNotExists(db, "Page", "VocabPlannerForcedVisible", "integer", 0);

                // Add the VocabList table
                string sql;
                // IF NOT EXISTS lets this create pass when VocabList is already present. The index
                // statement below has no such guard.
                sql = new[]
                {
                    "CREATE TABLE IF NOT EXISTS VocabList(",
                    "Id integer primary key autoincrement not null,",
                    "UniqueId varchar(36) not null,",
                    "Name varchar,",
                    "Description varchar,",
                    "IsExampleList integer,",
                    "Timestamp bigint,",
                    "SyncHash integer)"
                }.Combine("\n");
                db.Execute(sql);

                // Add the VocabListEntry table
                sql = new[]
                {
                    "CREATE TABLE IF NOT EXISTS VocabListEntry(",
                    "Id integer primary key autoincrement not null,",
                    "Text varchar,",
                    "VocabListId integer)"
                }.Combine("\n");
                db.Execute(sql);

                // VocabListEntry rows point to their list through VocabListId, and this index
                // serves lookups of a list's entries.
                db.Execute("CREATE INDEX VocabListEntry_VocabListId on VocabListEntry(VocabListId)");
            }
        }

        //Inserts a command of type 26 after every command of type 6 or 17 in the stored command sequences
        private class PageSetDbMigrator_4_1 : TransactMigratorBase
        {
            public override Version InputVersion => V4_0;
            public override Version OutputVersion => V4_1;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // With ESCAPE '!', each !" matches a literal quote, so the first pattern finds the
                // text type":"6" anywhere in the JSON. The closing quote keeps "60" from matching,
                // and a type stored as a bare number is not selected.
                var sql = new[]
                {
                    "SELECT Id AS Item1, SerializedCommands AS Item2",
                    "FROM CommandSequence",
                    "WHERE SerializedCommands LIKE '%type!\":!\"6!\"%' ESCAPE '!'",
                    "OR SerializedCommands LIKE '%type!\":!\"17!\"%' ESCAPE '!'",
                }.Combine("\n");
                // MutableTuple fields are filled by column name, which is why the SELECT aliases
                // Id and SerializedCommands as Item1 and Item2.
                var droppedSequences = db.Query<MutableTuple<int, string>>(sql);

                // With no candidate rows, the method returns before any statement is prepared, so
                // nothing needs finalizing.
                if (droppedSequences.Count == 0)
                {
                    return;
                }

                // A single raw SQLite statement is prepared once and reused for every changed row.
                var updateStatement =
                    db.Platform.SQLiteApi.Prepare2(db.Handle, "UPDATE CommandSequence SET SerializedCommands = ? WHERE Id = ?");
                // IntPtr -1 is SQLite's SQLITE_TRANSIENT destructor value, which makes SQLite copy
                // the bound text during the bind call.
                var sqliteTransient2 = new IntPtr(-1);
                // This check runs before the try, so a failed prepare throws without reaching the
                // finally and its Finalize.
                if (updateStatement == null)
                {
                    throw new Exception("Failed to prepare updateStatement in PageSetDbMigrator_4_1");
                }

                try
                {
                    foreach (var droppedSeq in droppedSequences)
                    {
                        // Blank rows cannot be parsed and are left unchanged.
                        if (string.IsNullOrWhiteSpace(droppedSeq.Item2))
                        {
                            //Invalid serialized commands in sequence
                            continue;
                        }

                        var foundCommand = false;

                        JContainer json = null;

                        // The parse and the walk share one try and any exception is swallowed. If
                        // the parse itself fails, json stays null and the row is skipped below.
                        try
                        {
                            // JObject.Parse needs an object at the root, so a row whose JSON is an
                            // array throws here and is skipped.
                            json = JObject.Parse(droppedSeq.Item2);

                            if (json == null)
                            {
                                continue;
                            }

                            // Only rows shaped as an object holding a $values array are edited;
                            // any other shape is left as stored.
                            if (!(json["$values"] is JArray arr))
                            {
                                continue;
                            }

                            // An index loop is used because the array grows while it is walked,
                            // which a foreach over the same JArray could not survive.
                            for (var i = 0; i < arr.Count; i++)
                            {
                                if (!(arr[i] is JObject jcommand))
                                {
                                    continue;
                                }

                                if (!(jcommand["$type"] is JValue type))
                                {
                                    continue;
                                }

                                // The $type is read as a number or a numeric string, e.g. "6"
                                // gives 6. A non-numeric type is skipped.
                                if (!int.TryParse(type.ToString(), out var intType))
                                {
                                    continue;
                                }

                                if (intType != 6 &&
                                    intType != 17)
                                {
                                    continue;
                                }


                                var newCommand = new JObject();
                                // The new type is stored as a string, the same form the filter
                                // reads.
                                newCommand.Add("$type",
                                    new JValue("26"));

                                // Incrementing i before the insert places the new command directly
                                // after the match, and the loop's own increment then steps past
                                // it. Example: types [6, 3] become [6, 26, 3], and the next check
                                // is on 3 at index 2.
                                i++;

                                arr.Insert(i, newCommand);

                                // One flag covers the whole sequence, so a row with several
                                // matches still gets a single UPDATE.
                                foundCommand = true;
                            }        
                        }
                        catch
                        {
                            //no-op on failure
                        }

                        // Rows whose parse failed, or that held no 6 or 17 command, keep their
                        // stored text untouched.
                        if (!foundCommand || json == null)
                        {
                            continue; //no matching command was found in this command sequence
                        }

                        
                        // Formatting.None writes compact JSON, so any whitespace in the stored
                        // text is dropped on rewrite.
                        var updatedCommandSeq = json.ToString(Newtonsoft.Json.Formatting.None);

                        if (string.IsNullOrWhiteSpace(updatedCommandSeq))
                        {
                            continue;
                        }

                        // Parameter 1 is the text and 2 is the Id, in the order of the ? marks.
                        // Length -1 lets SQLite read the string up to its terminator.
                        db.Platform.SQLiteApi.BindText16(updateStatement, 1, updatedCommandSeq, -1, sqliteTransient2);
                        db.Platform.SQLiteApi.BindInt(updateStatement, 2, droppedSeq.Item1);

                        // Any result other than Done throws out of the migrator. The finally block
                        // still finalizes the statement.
                        if (db.Platform.SQLiteApi.Step(updateStatement) != Result.Done)
                        {
                            throw new Exception("Failed to update command sequence in PageSetDbMigrator_4_1.");
                        }

                        // Reset returns the statement to its start so it can be stepped again. The
                        // next row's binds overwrite these values.
                        db.Platform.SQLiteApi.Reset(updateStatement);
                    }
                }
                finally
                {
                    // Finalize releases the prepared statement on both the normal path and the
                    // exception path.
                    db.Platform.SQLiteApi.Finalize(updateStatement);
                }
            }
        }

        //Removes the example vocab lists and the IsExampleList and Description columns for V4.3.
        private class PageSetDbMigrator_4_3 : TransactMigratorBase
        {
            public override Version InputVersion => V4_2;
            public override Version OutputVersion => V4_3;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Example lists must be deleted here, while IsExampleList still exists. After the
                // rebuild below that column is gone and this filter could not run.
                db.Execute("DELETE FROM VocabList WHERE IsExampleList == 1");
                DropV42ExampleAndDescriptionColumns(db);
            }


            /// <summary>
            /// Rebuilds VocabList by rename, create, copy and drop, keeping only the columns of
            /// V43VocabList. Id values are copied, so existing VocabListEntry.VocabListId links
            /// still point to the same lists. The new table's unique index on UniqueId makes the
            /// copy fail if two old lists share a UniqueId.
            /// </summary>
            private void DropV42ExampleAndDescriptionColumns(SQLiteConnection db)
            {
                // This yields the names Id, UniqueId, Name, Timestamp and SyncHash. The same
                // string is used for both the INSERT list and the SELECT list, so the two always
                // line up whatever order reflection returns.
                var vocabListCols = GetV43VocabListColumns();

                //Rename the old tbl include its data
                db.Execute("ALTER TABLE VocabList RENAME TO VocabList_old");

                //now write a new Vocablist (w/o old columns)
                db.CreateTable<V43VocabList>();

                //insert all vocab lists back into the table with ONLY the v43 columns.
                db.Execute($"INSERT INTO VocabList({vocabListCols}) SELECT {vocabListCols} FROM VocabList_old");

                //drop the old one
                db.Execute("DROP TABLE VocabList_old");
            }

            //Builds the column list of the V4.3 VocabList model
            private string GetV43VocabListColumns()
            {
                var cols = typeof(V43VocabList).GetRuntimeProperties();
                var propList = new List<PropertyInfo>();
                var sqlcolList = "";

                //ignore all properties marked with the Ignore attribute.
                foreach(var col in cols)
                {
                    // Only properties without [Ignore] become columns. V43VocabList marks none, so
                    // all five are kept.
                    if(col.GetCustomAttribute(typeof(IgnoreAttribute)) == null )
                    {
                        propList.Add(col);
                    }
                }

                //build the column list as a string
                for (int i = 0; i < propList.Count - 1; i++)
                {
                    // Every name but the last gets a trailing ", ". The last name is appended
                    // alone after the loop.
                    sqlcolList += (propList[i].Name + ", ");
                }
                // An empty property list would make this index -1 and throw. The five-property
                // model never reaches that.
                sqlcolList += propList[propList.Count - 1].Name;

                return sqlcolList;
            }

            /// <summary>
            /// [Table] gives this model the VocabList name, so CreateTable builds the new table
            /// under the old name. Its properties alone decide which columns survive.
            /// </summary>
            [Table("VocabList")]
            class V43VocabList
            {
                [PrimaryKey]
                [AutoIncrement]
                public int Id { get; private set; }

                [Indexed(Unique = true)]
                [NotNull]
                public Guid UniqueId { get; private set; }

                public string Name { get; set; }

                public DateTime Timestamp { get; private set; }

                public long SyncHash { get; private set; }
            }
        }

        //Adds the button search columns with defaults based on the content identifier and the high contrast capability
        private class PageSetDbMigrator_4_4 : TransactMigratorBase
        {
            public override Version InputVersion => V4_3;
            public override Version OutputVersion => V4_4;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Defaults for an ordinary page set, stored as integers: no duplicate matches,
                // hidden paths shown, path not accessible.
                var buttonSearchAllowDuplicateMatches = 0;
                var buttonSearchShowHiddenPaths = 1;
                var buttonSearchPathIsAccessible = 0;

                // The content identifier and CapabilityFlags both come from the first
                // PageSetProperties row.
                var contentIdentifier = db.ExecuteScalar<string>("SELECT ContentIdentifier FROM PageSetProperties");
                // HashSet.Contains returns false for a null identifier, so a page set without one
                // goes on to the capability check.
                var isCore14Plus1NB =
                    new HashSet<string>()
                    {
                        "Core First METACOM de_CH",
                        "Core First PCS de_CH",
                        "Core First PCS DE",
                        "Core First DE",
                        "Core First NB",
                        "Text de_DE",
                        "Text-NB"
                    }.Contains(contentIdentifier);

                const int buttonSearchHighContrast = 256;
                var capabilityFlags = db.ExecuteScalar<int>("SELECT CapabilityFlags FROM PageSetProperties");
                // Example: CapabilityFlags 0xff gives 255 & 256 = 0, so it is not high contrast;
                // 0x1ff gives 256, so it is.
                var isHighContrast = (capabilityFlags & buttonSearchHighContrast) != 0;


                // The identifier check comes first. A listed page set that also has the
                // high-contrast bit gets 1, 0, 0, not 1, 0, 1.
                if (isCore14Plus1NB)
                {
                    buttonSearchAllowDuplicateMatches = 1;
                    buttonSearchShowHiddenPaths = 0;
                    buttonSearchPathIsAccessible = 0;
                }
                else if (isHighContrast)
                {
                    buttonSearchAllowDuplicateMatches = 1;
                    buttonSearchShowHiddenPaths = 0;
                    buttonSearchPathIsAccessible = 1;
                }


                // The computed values are passed as the new columns' defaults rather than written
                // by a separate UPDATE.
                AddColumnIfNotExists(db, "PageSetProperties", "ButtonSearchAllowDuplicateMatches", "integer",
                    buttonSearchAllowDuplicateMatches);

                AddColumnIfNotExists(db, "PageSetProperties", "ButtonSearchShowHiddenPaths", "integer",
                    buttonSearchShowHiddenPaths);

                AddColumnIfNotExists(db, "PageSetProperties", "ButtonSearchPathIsAccessible", "integer",
                    buttonSearchPathIsAccessible);
            }
        }

        private class PageSetDbMigrator_4_5 : TransactMigratorBase
        {
            public override Version InputVersion => V4_4;
            public override Version OutputVersion => V4_5;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // A null default leaves existing buttons with no stored link indicator style.
                AddColumnIfNotExists(db, "Button", "LinkIndicatorStyle", "integer", null);
            }
        }

        private class PageSetDbMigrator_4_6 : TransactMigratorBase
        {
            public override Version InputVersion => V4_5;
            public override Version OutputVersion => V4_6;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Adds the language settings collection column, null for existing rows.
                AddColumnIfNotExists(db, "PageSetProperties", 
                    "SerializedLanguageSettingsCollection", "varchar", null);
            }
        }

        private class PageSetDbMigrator_4_9 : TransactMigratorBase
        {
            public override Version InputVersion => V4_8;
            public override Version OutputVersion => V4_9;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Existing rows receive this JSON text as their scroll button style, with
                // UseDefault set to true.
                AddColumnIfNotExists(db, "PageSetProperties", 
                    "SerializedScrollButtonStyle", "varchar",
                    "{\"UseDefault\":true,\"BackgroundColor\":16777215,\"BorderColor\":-7960954,\"ArrowColor\":-7960954,\"BorderWidth\":2.0}");
            }
        }

        private class PageSetDbMigrator_4_10 : TransactMigratorBase
        {
            public override Version InputVersion => V4_9;
            public override Version OutputVersion => V4_10;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                // Existing rows take this integer as their corner tab colour.
                AddColumnIfNotExists(db, "PageSetProperties", 
                    "LinkIndicatorCornerTabColor", "integer", 1258291200);
            }
        }

        private class PageSetDbMigrator_4_12 : TransactMigratorBase
        {
            public override Version InputVersion => V4_11;
            public override Version OutputVersion => V4_12;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                //This migrator conforms the stored language and adds the serialized page set defaults
                var oldLanguageString = db.ExecuteScalar<string>("SELECT Language FROM PageSetProperties");
                // A null or empty language is left as stored. Any other value is replaced by
                // ConformToIso's result.
                if (!string.IsNullOrEmpty(oldLanguageString))
                {
                    //fix any old languages that were not in Xx-XX format.
                    var newLangString = LanguageUtilities.ConformToIso(oldLanguageString);
                    // The UPDATE has no WHERE, so the conformed value is written to every
                    // PageSetProperties row, although it was read from the first.
                    var sql2 = new[]
                    {
                        "UPDATE PageSetProperties",
                        "SET Language = ?"
                    }.Combine("\n");
                    db.Execute(sql2, newLangString);
                }

                // These follow the same decision as the 4.4 step, but as bools so they can be
                // written into the JSON below.
                var buttonSearchAllowDuplicateMatches = false;
                var buttonSearchShowHiddenPaths = true;
                var buttonSearchPathIsAccessible = false;

                var contentIdentifier = db.ExecuteScalar<string>("SELECT ContentIdentifier FROM PageSetProperties");
                var isCore14Plus1NB =
                    new HashSet<string>()
                    {
                        "Core First METACOM de_CH",
                        "Core First PCS de_CH",
                        "Core First PCS DE",
                        "Core First DE",
                        "Core First NB",
                        "Text de_DE",
                        "Text-NB"
                    }.Contains(contentIdentifier);

                const int buttonSearchHighContrast = 256;
                var capabilityFlags = db.ExecuteScalar<int>("SELECT CapabilityFlags FROM PageSetProperties");
                var isHighContrast = (capabilityFlags & buttonSearchHighContrast) != 0;


                if (isCore14Plus1NB)
                {
                    buttonSearchAllowDuplicateMatches = true;
                    buttonSearchShowHiddenPaths = false;
                    buttonSearchPathIsAccessible = false;
                }
                else if (isHighContrast)
                {
                    buttonSearchAllowDuplicateMatches = true;
                    buttonSearchShowHiddenPaths = false;
                    buttonSearchPathIsAccessible = true;
                }

                // C# formats bools as True or False, and they are quoted. The ordinary case yields
                // {"ButtonSearchAllowDuplicateMatches":"False","ButtonSearchShowHiddenPaths":"True","ButtonSearchPathIsAccessible":"False"},
                // with JSON string values, not JSON booleans.
                var serializedDefaults = "{" +
                            $"\"ButtonSearchAllowDuplicateMatches\":\"{buttonSearchAllowDuplicateMatches}\"," +
                            $"\"ButtonSearchShowHiddenPaths\":\"{buttonSearchShowHiddenPaths}\"," +
                            $"\"ButtonSearchPathIsAccessible\":\"{buttonSearchPathIsAccessible}\"" +
                            "}";


                // The built JSON becomes the new column's default, which is how existing rows
                // receive it.
                AddColumnIfNotExists(db, "PageSetProperties", "SerializedPageSetDefaults", "varchar", 
                    serializedDefaults);
            }
        }

        //v4.14 replaced the AutoPlay flag of the video command with VideoCompleteAction
        private class PageSetDbMigrator_4_14 : TransactMigratorBase
        {
            public override Version InputVersion => V4_13;
            public override Version OutputVersion => V4_14;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                //Target command type 83, so only query those sequences
                var sql = new[]
                {
                    "SELECT Id AS Item1, SerializedCommands AS Item2",
                    "FROM CommandSequence",
                    "WHERE SerializedCommands LIKE '%type!\":!\"83!\"%' ESCAPE '!'",
                }.Combine("\n");
                // Only rows whose text contains type":"83" are read. The closing quote keeps 830
                // from matching.
                var causalSequences = db.Query<MutableTuple<int, string>>(sql);

                if (causalSequences.Count == 0)
                {
                    return;
                }

                var updateStatement =
                    db.Platform.SQLiteApi.Prepare2(db.Handle, "UPDATE CommandSequence SET SerializedCommands = ? WHERE Id = ?");
                // This is the same SQLITE_TRANSIENT value as in the 4.1 step, so SQLite copies
                // each bound string.
                var sqliteTransient2 = new IntPtr(-1);
                if (updateStatement == null)
                {
                    throw new Exception("Failed to prepare updateStatement in PageSetDbMigrator_4_14");
                }

                try
                {
                    //Modify each to replace the AutoPlay options in video command sequence
                    foreach (var seq in causalSequences)
                    {
                        if (string.IsNullOrWhiteSpace(seq.Item2))
                        {
                            //Invalid serialized commands in sequence
                            continue;
                        }

                        var foundVideoCommand = false;

                        JContainer json = null;

                        try
                        {
                            // A parse failure is swallowed and leaves json null, so the row is
                            // skipped below.
                            json = JObject.Parse(seq.Item2);

                            if (json == null)
                            {
                                continue;
                            }

                            if (!(json["$values"] is JArray arr))
                            {
                                continue;
                            }

                            // A foreach works here because the loop changes properties on each
                            // command, not the array itself. OfType skips items that are not
                            // objects.
                            foreach (var jcommand in arr.OfType<JObject>())
                            {
                                if (!(jcommand["$type"] is JValue type))
                                {
                                    continue;
                                }

                                if (!int.TryParse(type.ToString(), out var intType))
                                {
                                    continue;
                                }

                                if (intType != 83)
                                {
                                    continue;
                                }

                                // A video command without AutoPlay is read as AutoPlay false.
                                var wasAutoPlay = (jcommand["AutoPlay"] as JValue)?.ToObject<bool>() ?? false;

                                // Remove does nothing if AutoPlay is absent. The Add below throws
                                // if VideoCompleteAction already exists, and the catch swallows
                                // that.
                                jcommand.Remove("AutoPlay");

                                // AutoPlay true maps to PlayNext and false to None.
                                jcommand.Add("VideoCompleteAction", new JValue(wasAutoPlay ? VideoCompleteAction.PlayNext : VideoCompleteAction.None));

                                // The flag is set per converted command, but one write covers the
                                // whole sequence.
                                foundVideoCommand = true;
                            }
                        }
                        catch
                        {
                            //no-op on failure
                        }

                        // Rows that failed to parse or held no type 83 command are not rewritten.
                        if (!foundVideoCommand || json == null)
                        {
                            continue; //old video command not found in this command sequence
                        }

                        // The sequence is re-serialized compactly, with the converted commands in
                        // place.
                        var updatedCommandSeq = json.ToString(Newtonsoft.Json.Formatting.None);

                        if (string.IsNullOrWhiteSpace(updatedCommandSeq))
                        {
                            continue;
                        }

                        // The text binds to the first ? and the row Id to the second, matching the
                        // UPDATE's parameter order.
                        db.Platform.SQLiteApi.BindText16(updateStatement, 1, updatedCommandSeq, -1, sqliteTransient2);
                        db.Platform.SQLiteApi.BindInt(updateStatement, 2, seq.Item1);

                        // A step that does not finish with Done throws, and the finally below
                        // still finalizes the statement.
                        if (db.Platform.SQLiteApi.Step(updateStatement) != Result.Done)
                        {
                            throw new Exception("Failed to update command sequence in PageSetDbMigrator_4_14.");
                        }

                        // Reset makes the single prepared statement reusable for the next
                        // converted row.
                        db.Platform.SQLiteApi.Reset(updateStatement);
                    }
                }
                finally
                {
                    // The statement is finalized on every exit from the try, including a thrown
                    // exception.
                    db.Platform.SQLiteApi.Finalize(updateStatement);
                }
            }
        }

        //Replaces the $type of command types that are no longer available
        private sealed class PageSetDbMigrator_4_15 : TransactMigratorBase
        {
            /// <summary>
            /// The logger is used only to report parse failures, which the other command-sequence
            /// steps swallow silently.
            /// </summary>
            private readonly ILogger<PageSetDbMigrator_4_15> _logger;

            public PageSetDbMigrator_4_15() : base()
            {
                // This resolves from the static CoreIoc provider at construction, so that provider
                // must be ready before the migrator is created.
                _logger = CoreIoc.Provider.Resolve<ILogger<PageSetDbMigrator_4_15>>();
            }

            public override Version InputVersion => V4_14;
            public override Version OutputVersion => V4_15;

            public override void MigrateInTransaction(SQLiteConnection db)
            {
                //migrate two command types.  
                MigrateCommandType(db, $"Snap.Core.Commands.AccessIt.AccessItSendText, Snap.Core", $"85");
                // Each call selects and rewrites only rows carrying its own old type name. The
                // first call's writes are stored before the second query runs, so a row holding
                // both types is read again with its first change already in place.
                MigrateCommandType(db, $"Snap.Core.Commands.ExitScanGroup, Snap.Core", $"1004");
            }

            /// <summary>
            /// Replaces the $type of every command whose $type exactly equals initialType with
            /// targetType, across all matching rows.
            /// </summary>
            private void MigrateCommandType(SQLiteConnection db, string initialType, string targetType)
            {
                //grab the cmd seq containing the $type.
                var sql = $"SELECT Id as Item1, SerializedCommands as Item2\r\n" +
                          $"FROM CommandSequence\r\n" +
                          $"WHERE SerializedCommands LIKE ? ESCAPE '!'";
                // The pattern is bound as a parameter and, with '!' as escape, matches the text
                // $type":"initialType". Any % or _ in initialType would act as a wildcard; the two
                // names passed contain neither.
                var badCommandSequences = db.Query<MutableTuple<int, string>>(sql,
                    "%$type!\":!\"" + initialType + "!\"%");

                // A null or empty result returns before a statement is prepared.
                if (badCommandSequences == null || badCommandSequences.Count == 0)
                {
                    return;
                }

                // The ?? throw means a failed prepare throws before the try, leaving nothing to
                // finalize.
                var updateStatement = db.Platform.SQLiteApi.Prepare2(db.Handle, "UPDATE CommandSequence SET SerializedCommands = ? WHERE Id = ?")
                    ?? throw new Exception("Failed to prepare updateStatement in PageSetDbMigrator_4_15");

                try
                {
                    var sqliteTransient2 = new IntPtr(-1);

                    // Rows with null or empty text are filtered out before parsing.
                    // Whitespace-only text still reaches Parse and is logged as a failure.
                    foreach (var badSequence in badCommandSequences.Where(v => !string.IsNullOrEmpty(v.Item2)))
                    {
                        var foundBadCommand = false;

                        JContainer json;
                        try
                        {
                            // Only the parse is guarded here. An exception while walking the
                            // commands propagates out of the migrator.
                            json = JObject.Parse(badSequence.Item2);
                        }
                        catch(Exception e)
                        {
                            _logger.LogError(e, "Failed to parse serialized command");
                            continue;
                        }

                        if (!(json["$values"] is JArray arr))
                        {
                            continue;
                        }

                        foreach (var jcommand in arr.OfType<JObject>())
                        {
                            // The comparison is an exact string match, so a $type with any other
                            // text is left alone.
                            if (!(jcommand["$type"] is JValue type) || (type.ToObject<string>() != initialType))
                            {
                                continue;
                            }

                            //Set the target $type.
                            type.Replace(new JValue(targetType));
                            // Replace swaps the JValue inside its parent property, so json carries
                            // the change when it is re-serialized below.
                            foundBadCommand = true;
                        }

                        if (!foundBadCommand)
                        {
                            continue; //old command with the corresponding $type not found in this command sequence
                        }

                        // Compact serialization of the edited tree, written back only when at
                        // least one command matched.
                        var updatedCommandSeq = json.ToString(Newtonsoft.Json.Formatting.None);

                        if (string.IsNullOrWhiteSpace(updatedCommandSeq))
                        {
                            continue;
                        }

                        // The text binds to parameter 1 and the Id to parameter 2, reusing one
                        // statement for each rewritten row.
                        db.Platform.SQLiteApi.BindText16(updateStatement, 1, updatedCommandSeq, -1, sqliteTransient2);
                        db.Platform.SQLiteApi.BindInt(updateStatement, 2, badSequence.Item1);

                        // A failed step throws, and the finally still finalizes the statement.
                        if (db.Platform.SQLiteApi.Step(updateStatement) != Result.Done)
                        {
                            throw new Exception("Failed to update command sequence in PageSetDbMigrator_4_15.");
                        }

                        // Reset lets the same statement run again for the next row.
                        db.Platform.SQLiteApi.Reset(updateStatement);
                    }
                }
                finally
                {
                    // Finalize runs on both the normal path and the exception path.
                    db.Platform.SQLiteApi.Finalize(updateStatement);
                }
            }
        }

        #endregion Database Migrations

        /// <summary>
        /// Change set of a page set.
        /// </summary>
        public partial class ChangeSet : PageSet, IChangeSet<PageSet>
        {
            /// <summary>
            /// Changeset properties.
            /// </summary>
            private ChangeSetProperties _changeSetProperties;

            /// <summary>
            /// Initializes the Changeset database or throws an error.
            /// </summary>
            protected ChangeSet(string path) : base(path, (IUser)null, (IMigrationCallback)null)
            {
                // This check runs after the base constructor has handled path, with no user and no
                // migration callback. A file that is not a change set raises
                // SyncChangesetException with ChangesetNotFound. ChangeSetProperties is read from
                // the first table row on first use and then cached. TargetIdentifier builds a new
                // SyncIdentifier on each read from that row's TargetPageSetUniqueId.
                if (!IsChangeSet())
                {
                    throw new SyncChangesetException(null, SyncChangesetExceptionReason.ChangesetNotFound);
                }
            }

            /// <summary>
            /// Change set properties.
            /// </summary>
            /// <value>The change set properties.</value>
            private ChangeSetProperties ChangeSetProperties => _changeSetProperties ?? (_changeSetProperties = Execute(db => db.Table<ChangeSetProperties>().First()));

            /// <summary>
            /// Live pageset identifier.
            /// </summary>
            /// <value>Identifier of the original pageSet</value>
            public SyncIdentifier TargetIdentifier
                => new SyncIdentifier(
                    SyncableItemType.SnapPageSet.ToString(),
                    ChangeSetProperties.TargetPageSetUniqueId.ToString());
        }
    }
}
