/*
 * Decides whether a button's content tag should be kept as a numeric id and which parts to sync,
 * and builds a map from row id to tag number. Both button decisions stop early on an empty content
 * tag. Both rely on IsBehaviorSupport, which judges template buttons by their deserialized tag and
 * other buttons by their commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using SQLite.Net;

namespace Snap.Core.ContentGeneration.Impl
{
    public static class SnapContentUtilities
    {
        /// <summary>
        /// Returns true for a behavior-support template button unless its tag has the
        /// collection-link attribute. Otherwise it is true only when both the library symbol id and
        /// the page-set image id are 0.
        /// </summary>
        public static bool ShouldSaveLclId(this Button templateBtn, IContentTagHelper tagHelper)
        {
            if (string.IsNullOrEmpty(templateBtn.ContentTag))
            {
                return false;
            }

            var tag = tagHelper.DeserializeContentTag(templateBtn.ContentTag);
            // A tag that fails to deserialize counts as not a collection link.
            var isCollectionButton = tag?.HasAttribute(BtnAttribute.CollectionLink) ?? false;

            if (IsBehaviorSupport(templateBtn, true, tagHelper) && !isCollectionButton)
            {
                return true;
            }

            return templateBtn.LibrarySymbolId == 0 && templateBtn.PageSetImageId == 0;
        }

        public static LclSyncType ShouldSyncLclId(this Button button)
        {
            if (string.IsNullOrEmpty(button.ContentTag))
            {
                return LclSyncType.None;
            }

            // Only a whole-number tag such as "42" goes on; a tag like "abc" yields None.
            var tagNumberParsed = int.TryParse(button.ContentTag, out _);

            if (!tagNumberParsed)
            {
                return LclSyncType.None;
            }

            // Buttons with a behavior-support command sync the label only.
            if (IsBehaviorSupport(button, false))
            {
                return LclSyncType.SyncLabel;
            }

            return LclSyncType.SyncBoth;
        }

        public enum LclSyncType
        {
            None,
            SyncLabel,
            SyncSymbol,
            SyncBoth
        }

        /// <summary>
        /// Buttons without a command sequence give false here.
        /// </summary>
        public static bool IsBehaviorSupport(Button button, bool isTemplateButton, IContentTagHelper tagHelper = null)
        {
            if (!isTemplateButton)
            {
                var supportHandler = (button.CommandSequence?.Commands?.FirstOrDefault(handler => handler.Category == CommandCategoryType.BehaviorSupports));

                return supportHandler != null;
            }

            // Falls back to a default helper when none is passed.
            tagHelper = tagHelper ?? new SnapContentTagHelper();
            return tagHelper.DeserializeContentTag(button.ContentTag) is SnapTagBehaviorSupportBase;
        }

        public static Dictionary<int, int> GetIdToLclIdMapping<TTable>( SQLiteConnection dbRef, TableColumn lclIdTableColumn) where TTable : class
        {
            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            // The table and column names are joined straight into the SQL text, so they must be
            // valid identifiers.
            string query = "SELECT * FROM " + lclIdTableColumn.TableName + " WHERE " + lclIdTableColumn.ColumnName + " IS NOT NULL AND trim(" + lclIdTableColumn.ColumnName + ") != ''";
            dynamic dynamicList = null;
            if (typeof(TTable) == typeof(Page))
            {
                dynamicList = dbRef.Query<Page>(query);
            }
            else if (typeof(TTable) == typeof(Button))
            {
                dynamicList = dbRef.Query<Button>(query);
            }
            // Any type other than Page or Button gives null rather than an empty map.
            if (dynamicList == null)
            {
                return null;
            }
            foreach (dynamic item in dynamicList)
            {
                if (item.Id == 0)
                {
                    item.Save();
                }

                // The number comes from ContentTag, and -1 marks a failed parse, so a tag of "-1"
                // is skipped too.
                int lclId = int.TryParse(item.ContentTag, out int result) ? result : -1;
                if (lclId != -1)
                {
                    if (!dictionary.ContainsKey(item.Id))
                    {
                        dictionary.Add(item.Id, lclId);
                    }
                    else
                    {
                        // A repeated Id stops the whole mapping with an exception.
                        throw new System.Exception("Attempting to iterate over the same button more than once.");
                    }
                }
            }

            return dictionary;
        }
    }
}
