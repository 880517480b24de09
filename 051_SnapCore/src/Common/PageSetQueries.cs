/*
 * Reads page listings and page-set languages straight from a page set's SQLite store, using
 * hand-built SQL and the low-level SQLite statement API instead of object mapping. The nested Ti
 * class turns entity property lambdas into table and column names once, and both query methods
 * splice those names into their SQL text. GetPageInfo builds its join kind, filter, ordering and
 * row limit from the sort mode and search term. Inside pageSet.Execute it then prepares, binds,
 * steps rows into PageInfo objects and finalizes. GetPageSetLanguages follows the same prepare,
 * step and finalize order over a UNION of three language columns.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using JetBrains.Annotations;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Snap.Core.Common
{
    public static class PageSetQueries
    {
        /// <summary>
        /// Used as the destructor argument when binding text; in the SQLite C API, -1 is
        /// SQLITE_TRANSIENT, which makes SQLite copy the string during the bind call.
        /// </summary>
        private static readonly IntPtr NegativePointer = new IntPtr(-1);

        // Table and column name references to avoid magic strings in the queries.
        private static class Ti
        {
            /// <summary>
            /// Kept only for its TableName. Every name below comes from TableColumn.Factory on a
            /// property lambda when Ti is first used, so renaming an entity property carries
            /// through to the SQL.
            /// </summary>
            private static readonly TableColumn PageIdTableColumn = TableColumn.Factory<Page>(page => page.Id);
            public static readonly string PageTable = PageIdTableColumn.TableName;
            public static readonly string UniqueId = TableColumn.Factory<Page>(page => page.UniqueId).ColumnName;
            public static readonly string Title = TableColumn.Factory<Page>(page => page.Title).ColumnName;
            public static readonly string LibrarySymbolId = TableColumn.Factory<Page>(page => page.LibrarySymbolId).ColumnName;
            public static readonly string PageSetImageId = TableColumn.Factory<Page>(page => page.PageSetImageId).ColumnName;
            public static readonly string PageType = TableColumn.Factory<Page>(page => page.PageType).ColumnName;
            public static readonly string Timestamp = TableColumn.Factory<Page>(page => page.Timestamp).ColumnName;
            public static readonly string Language = TableColumn.Factory<Page>(page => page.Language).ColumnName;
            public static readonly string SerializedMetadata = TableColumn.Factory<Page>(page => page.SerializedMetadata).ColumnName;
            public static readonly string SymbolColorDataId = TableColumn.Factory<Page>(page => page.SymbolColorDataId).ColumnName;
            public static readonly string SerializedSymbolPersonColors = TableColumn.Factory<Page>(page => page.SerializedSymbolPersonColors).ColumnName;
            public static readonly string PageExtraTable = PageExtra.TableName;
            public static readonly string AccessedAt = PageExtra.AccessedAtColumn;
            private static readonly TableColumn ElementReferenceIdTableColumn = TableColumn.Factory<ElementReference>(elementReference => elementReference.Id);
            public static readonly string ElementReferenceTable = ElementReferenceIdTableColumn.TableName;
            public static readonly string ElementReferenceLanguage = TableColumn.Factory<ElementReference>(elementReference => elementReference.Language).ColumnName;
            private static readonly TableColumn PageSetPropertiesIdTableColumn = TableColumn.Factory<PageSetProperties>(pageSetProperties => pageSetProperties.Id);
            public static readonly string PageSetPropertiesTable = PageSetPropertiesIdTableColumn.TableName;
            public static readonly string PageSetPropertiesLanguage = TableColumn.Factory<PageSetProperties>(pageSetProperties => pageSetProperties.Language).ColumnName;
        }

        /// <summary>
        /// Reads every page except Base pages, and also skips ToolBar pages unless includeToolBar
        /// is set. The column order in the SELECT must match the indexes 0 to 10 read in the row
        /// loop.
        /// </summary>
        [NotNull]
        public static List<PageInfo> GetPageInfo([NotNull] IPageSet pageSet, string searchTerm = null, PageSort sort = PageSort.All, bool includeToolBar = false)
        {
            var whereClause = string.Empty;
            // LEFT OUTER keeps pages that have no PageExtra row; their NULL AccessedAt reads back
            // as 0 ticks. RecentlyOpened switches to INNER so that only pages with an access
            // record appear.
            var innerEqual = "LEFT OUTER";
            switch (sort)
            {
                case PageSort.All:
                    {
                        if (string.IsNullOrEmpty(searchTerm))
                        {
                            // selectClause already ends with its WHERE filter, so this clause
                            // appends straight after it. IFNULL(Title + 1, 0) is a sort key: a
                            // NULL title gets 0 and other titles get their leading numeric value
                            // plus one. So NULL sorts before 'Home' (1), and 'Home' before '3
                            // Rooms' (4), with NOCASE title order breaking ties.
                            whereClause = $"ORDER BY IFNULL({PageSetQueries.Ti.Title} + 1, 0), {PageSetQueries.Ti.Title} COLLATE NOCASE ASC";
                        }
                        else
                        {
                            // A search term instead extends the WHERE with a substring match; the
                            // single ? is parameter 1, bound to searchTerm below.
                            whereClause = $"AND {PageSetQueries.Ti.Title} LIKE '%' || ? || '%' ORDER BY {PageSetQueries.Ti.Title} COLLATE NOCASE ASC";
                        }
                    }
                    break;
                case PageSort.RecentlyOpened:
                    {
                        innerEqual = "INNER";
                        if (string.IsNullOrEmpty(searchTerm))
                        {
                            // Most recently accessed pages come first, capped at 15 rows; the cap
                            // applies only without a search term, because the search branch has no
                            // LIMIT.
                            whereClause = $"ORDER BY {PageSetQueries.Ti.AccessedAt} DESC, IFNULL({PageSetQueries.Ti.Title} + 1, 0), {PageSetQueries.Ti.Title} COLLATE NOCASE ASC LIMIT 15";
                        }
                        else
                        {
                            whereClause = $"AND {PageSetQueries.Ti.Title} LIKE '%' || ? || '%' ORDER BY {PageSetQueries.Ti.AccessedAt} DESC, {PageSetQueries.Ti.Title} COLLATE NOCASE ASC";
                        }
                        break;
                    }
            }

            var selectClause = $"SELECT {PageSetQueries.Ti.UniqueId}, {PageSetQueries.Ti.Title}, {PageSetQueries.Ti.AccessedAt}, {PageSetQueries.Ti.LibrarySymbolId}, {PageSetQueries.Ti.PageSetImageId}, {PageSetQueries.Ti.Timestamp}, {PageSetQueries.Ti.Language}, {PageSetQueries.Ti.SerializedMetadata}, {PageSetQueries.Ti.PageType}, {PageSetQueries.Ti.SymbolColorDataId}, {PageSetQueries.Ti.SerializedSymbolPersonColors} " +
                $"FROM {PageSetQueries.Ti.PageTable} NATURAL {innerEqual} JOIN {PageSetQueries.Ti.PageExtraTable} " +
                (includeToolBar ? $"WHERE {PageSetQueries.Ti.PageType} != '{(int)PageType.Base}' "
                        : $"WHERE {PageSetQueries.Ti.PageType} != '{(int)PageType.Base}' AND {PageSetQueries.Ti.PageType} != '{(int)PageType.ToolBar}' ")
            ;
            var fullQuery = selectClause + whereClause;
            return pageSet.Execute(db =>
            {
                var api = db.Platform.SQLiteApi;
                var stmt = api.Prepare2(db.Handle, fullQuery);
                if (stmt == null)
                    return null;

                // Bind values
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // The term is bound only when the SQL contains the ? placeholder, which is
                    // exactly when searchTerm is non-empty; length -1 makes SQLite read up to the
                    // string terminator.
                    api.BindText16(stmt, 1, searchTerm, -1, NegativePointer);
                }

                // Step through search results
                var pageInfoList = new List<PageInfo>();
                while (api.Step(stmt) == Result.Row)
                {
                    var pageInfo = new PageInfo(pageSet);
                    // Guid.Parse throws if a stored UniqueId is not valid GUID text, and the
                    // exception ends the whole listing.
                    pageInfo.PageUniqueId = Guid.Parse(api.ColumnText16(stmt, 0));
                    pageInfo.PageTitle = api.ColumnText16(stmt, 1);
                    // AccessedAt and Timestamp are stored as DateTime tick counts and rebuilt with
                    // unspecified kind.
                    pageInfo.AccessedAt = new DateTime(api.ColumnInt64(stmt, 2));
                    pageInfo.LibrarySymbolId = api.ColumnInt(stmt, 3);
                    pageInfo.PageSetImageId = api.ColumnInt(stmt, 4);
                    pageInfo.Timestamp = new DateTime(api.ColumnInt64(stmt, 5));
                    pageInfo.Language = api.ColumnText16(stmt, 6);
                    pageInfo.Metadata = PageMetadata.Factory(api.ColumnText16(stmt, 7));
                    pageInfo.PageType = (PageType)api.ColumnInt(stmt, 8);
                    pageInfo.SymbolColorDataId = api.ColumnInt(stmt, 9);
                    pageInfo.SerializedSymbolPersonColors = api.ColumnText16(stmt, 10);
                    pageInfoList.Add(pageInfo);
                }

                // Finish
                api.Finalize(stmt);
                return pageInfoList;
            });
        }

        public static HashSet<string> GetPageSetLanguages(PageSet pageSet)
        {
            // UNION merges the three lists and drops exact duplicates. Page and element-reference
            // languages exclude NULL, the neutral model name (matched case-insensitively through
            // COLLATE NOCASE) and 'rw_RW', and toolbar pages are skipped; PageSetProperties
            // languages pass unfiltered.
            var query = string.Join("\n",
                $"SELECT DISTINCT {Ti.PageSetPropertiesLanguage} FROM {Ti.PageSetPropertiesTable}",
                "UNION",
                $"SELECT DISTINCT {Ti.Language} FROM {Ti.PageTable} WHERE {Ti.PageType} != {(int) PageType.ToolBar} AND {Ti.Language} IS NOT NULL AND {Ti.Language} != '{NeutralLanguageModel.NeutralLanguageModelName}' COLLATE NOCASE AND {Ti.Language} != 'rw_RW'",
                "UNION",
                $"SELECT DISTINCT {Ti.ElementReferenceLanguage} FROM {Ti.ElementReferenceTable} WHERE {Ti.ElementReferenceLanguage} IS NOT NULL AND {Ti.ElementReferenceLanguage} != '{NeutralLanguageModel.NeutralLanguageModelName}' COLLATE NOCASE AND {Ti.ElementReferenceLanguage} != 'rw_RW'");
            
            return pageSet.Execute(db =>
            {
                var languages = new HashSet<string>();
                var api = db.Platform.SQLiteApi;
                var stmt = api.Prepare2(db.Handle, query);
                // A query that cannot be prepared yields an empty set.
                if (stmt == null)
                    return languages;

                // Step through search results
                while (api.Step(stmt) == Result.Row)
                {
                    // Each value is normalized by ConformToIso before insertion, so spellings the
                    // database keeps apart but that conform to the same code collapse into one
                    // entry.
                    languages.Add(LanguageUtilities.ConformToIso(api.ColumnText16(stmt, 0)));
                }

                // Finish
                api.Finalize(stmt);
                return languages;
            });
        }
    }
}
