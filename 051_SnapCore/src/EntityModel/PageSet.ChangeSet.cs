/*
 * Packages a set of page set changes as a separate SQLite page set file and replays it onto
 * another page set during sync. Factory checks the given tokens against the source page set and
 * exports the items that still exist. It then replaces the exported sync data with exactly those
 * tokens, copies the properties when a properties token is present, and records a
 * ChangeSetProperties row. Open reopens such a file by path. ApplyTo checks the target's identity
 * and sync value, then replaces each referenced item in the target inside one transaction and
 * advances the target's sync value. GetFormattedMetadata renders the stored tokens as readable
 * text.
 */
using SQLite.Net;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Briteza.Shared.Common;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.Logging;
using Snap.Core.Services;
using Snap.Core.Sync;
using static Snap.Core.Sync.ClientCentricSyncModel;
using Snap.Core.Sync.Impl;

namespace Snap.Core.EntityModel
{
    public partial class PageSet : ConnectionOwner<SQLiteConnection>, IPageSet, IColorReplacementInfoProvider, ISyncableClientDocument
    {
        #region Export/Import

        public partial class ChangeSet : PageSet, IChangeSet<PageSet>, ISyncableItemCollection
        {
            /// <summary>
            /// The file extension associated with page set sync changeset files.
            /// </summary>
            public static string FileExtension = ".scs";

            /// <inheritdoc />
            public SyncValue FromSyncValue => new SyncValue (ChangeSetProperties.FromTimestamp, ChangeSetProperties.FromSyncHash);

            /// <inheritdoc />
            public SyncValue ToSyncValue => new SyncValue (ChangeSetProperties.ToTimestamp, ChangeSetProperties.ToSyncHash);

            /// <inheritdoc />
            public string Title => ChangeSetProperties.Title;

            /// <inheritdoc />
            public string Author => ChangeSetProperties.Author;

            /// <inheritdoc />
            public string Device => ChangeSetProperties.Device;

            /// <summary>
            /// Returns this changeset's sync token collection (could be empty but not be null).
            /// </summary>
            public IReadOnlyList<SyncableItemToken> GetChangeSetSyncableItemTokens()
            {
                // Runs SyncData.SyncableItemTokens against this changeset's own connection, so it
                // returns the tokens Factory wrote after clearing the exported sync data, not the
                // export's originals.
                return Execute (SyncData.SyncableItemTokens);
            }

            /// <inheritdoc />
            public void ApplyTo (PageSet pageSet)
            {
                // Used only to tag the exceptions thrown below.
                string documentId = pageSet.UniqueId.ToString ();

                // Three preconditions are checked in order before anything is written, and the
                // first failure wins. The target must match TargetIdentifier by UniqueId. The
                // changeset's from value must equal the target's current sync value, so the
                // changes only apply to the exact state they were built against. The target must
                // not be prepared for use.
                if(!pageSet.SyncIdentifier.UniqueId.Equals (TargetIdentifier.UniqueId)) {
                    throw new SyncChangesetException (documentId, SyncChangesetExceptionReason.ChangesetDocumentIdMismatch);
                } else if(!FromSyncValue.Equals (pageSet.SyncValue)) {
                    throw new SyncConcurrencyException ("The change set from sync value does not equal the page set sync value");
                } else if(pageSet.IsPreparedForUse) {
                    throw new SyncDocumentException (documentId, SyncDocumentExceptionReason.DocumentInUse);
                }

                // Read from this changeset's database before entering the target's connection, so
                // the loop below works over a fixed list.
                var changeSetTokens = GetChangeSetSyncableItemTokens ();
                pageSet.Execute(db =>
                {
                    // All replacements and the final sync value update share one transaction, so
                    // an exception from any token leaves the target as it was before the call.
                    db.RunInTransaction (() =>
                    {
                        // Token types are stored as enum names, so each is converted once here and
                        // compared with case-sensitive string equality in the loop.
                        var pageType = SyncableItemType.Page.ToString ();
                        var buttonUsageBlockType = SyncableItemType.ButtonUsageBlock.ToString ();
                        var vocabListType = SyncableItemType.VocabList.ToString ();
                        var whiteboardType = SyncableItemType.Whiteboard.ToString ();
                        var pageSetPropertiesType = SyncableItemType.PageSetProperties.ToString ();

                        foreach (var token in changeSetTokens) {
                            // A token whose identifier is not a GUID aborts the whole apply.
                            if(!Guid.TryParse (token.SyncIdentifier.UniqueId, out Guid syncedItemUniqueId)) {
                                throw new SyncMiscException (SyncMiscExceptionReason.IdentifierParse);
                            }
                            if(token.SyncIdentifier.Type.Equals (pageType)) {
                                // Each item type follows the same pattern. Any copy already in the
                                // target is removed first, whether or not the token is a deletion.
                                // Then, unless the token is a deletion, the changeset's version is
                                // copied in. A changed item is therefore replaced whole, never
                                // merged.
                                var currentPage = pageSet.LoadPage(syncedItemUniqueId, false);
                                // This page must be deleted
                                if(currentPage != null) {
                                    // The entry is dropped from the target's page cache before
                                    // removal, so later loads of this id do not return the removed
                                    // page.
                                    pageSet._pagesCache.Remove(syncedItemUniqueId);
                                    currentPage.Remove();
                                }
                                // This page must be added or changed
                                if(!token.Deleted) {
                                    // Unqualified LoadPage reads from the changeset itself, not
                                    // the target. A non-deleted token with no matching page in the
                                    // changeset means the file is inconsistent.
                                    var page = LoadPage (syncedItemUniqueId, false);
                                    if(page == null) {
                                        throw new SyncChangesetException(documentId, SyncChangesetExceptionReason.ChangesetInvalidItemToken);
                                    } else if(!page.SyncValue.Equals(token.SyncValue)) {
                                        throw new SyncConcurrencyException("A Change set token sync value doesn't match the sync value of the referenced page");
                                    }

                                    // The page is copied into the target and saved, then stamped
                                    // with the changeset page's sync value, so the target's copy
                                    // ends up with the same value as the changeset's page.
                                    var pageCopy = page.DeepCopy (pageSet);
                                    pageCopy.Save ();
                                    pageCopy.UpdateSyncValue (page.SyncValue);
                                }
                            } else if (token.SyncIdentifier.Type.Equals (buttonUsageBlockType)) {
                                // Same delete-then-copy pattern. Removal goes through the target's
                                // tracker, and the replacement at the next step is read from this
                                // changeset's own tracker.
                                var currentButtonUsageBlock = pageSet._buttonUsageTracker.GetBlock (syncedItemUniqueId);
                                // This ButtonUsageBlock must be deleted
                                if (currentButtonUsageBlock != null) {
                                    pageSet._buttonUsageTracker.RemoveBlock (currentButtonUsageBlock);
                                }
                                // This ButtonUsageBlock must be added or changed
                                if (!token.Deleted) {
                                    var buttonUsageBlock = _buttonUsageTracker.GetBlock(syncedItemUniqueId); 
                                    if(buttonUsageBlock == null) {
                                        throw new SyncChangesetException(documentId, SyncChangesetExceptionReason.ChangesetInvalidItemToken);
                                    } else if(!buttonUsageBlock.SyncValue.Equals(token.SyncValue)) {
                                        throw new SyncConcurrencyException("A Change set token sync value doesn't match the sync value of the referenced ButtonUsageBlock");
                                    }

                                    var buttonUsageBlockCopy = buttonUsageBlock.DeepCopy (pageSet);
                                    buttonUsageBlockCopy.Save ();
                                    buttonUsageBlockCopy.UpdateSyncValue (buttonUsageBlock.SyncValue);
                                }
                            } else if (token.SyncIdentifier.Type.Equals (vocabListType)) {
                                // Same pattern for vocab lists. GetVocabList on pageSet looks in
                                // the target, while the unqualified call below looks in the
                                // changeset.
                                var currentVocabList = pageSet.GetVocabList (syncedItemUniqueId);
                                // This list must be deleted
                                if (currentVocabList != null) {
                                    currentVocabList.Remove ();
                                }
                                // This list must be added or changed
                                if (!token.Deleted) {
                                    var vocabList = GetVocabList (syncedItemUniqueId);
                                    if (vocabList == null) {
                                        throw new SyncChangesetException (documentId, SyncChangesetExceptionReason.ChangesetInvalidItemToken);
                                    }
                                    // Unlike pages and usage blocks, the loaded list is attached
                                    // to this changeset through __InternalSetPageSet before its
                                    // sync value is compared and it is copied.
                                    vocabList.__InternalSetPageSet (this);
                                    if (!vocabList.SyncValue.Equals (token.SyncValue)) {
                                        throw new SyncConcurrencyException ("A Change set token sync value doesn't match the sync value of the referenced VocabList");
                                    }

                                    var vocabListCopy = vocabList.DeepCopy (pageSet);
                                    vocabListCopy.Save ();
                                    vocabListCopy.UpdateSyncValue (vocabList.SyncValue);
                                }
                            } else if (token.SyncIdentifier.Type.Equals (whiteboardType)) {
                                var currentWhiteboard = pageSet.GetWhiteboard (syncedItemUniqueId);
                                // This whiteboard must be deleted
                                if (currentWhiteboard != null) {
                                    currentWhiteboard.Remove ();
                                }
                                // This whiteboard must be added or changed
                                if (!token.Deleted) {
                                    var whiteboard = GetWhiteboard (syncedItemUniqueId);
                                    if (whiteboard == null) {
                                        throw new SyncChangesetException (documentId, SyncChangesetExceptionReason.ChangesetInvalidItemToken);
                                    }
                                    // Whiteboards get the same attach step as vocab lists before
                                    // the sync value check.
                                    whiteboard.__InternalSetPageSet (this);
                                    if (!whiteboard.SyncValue.Equals (token.SyncValue)) {
                                        throw new SyncConcurrencyException ("A Change set token sync value doesn't match the sync value of the referenced whiteboard");
                                    }

                                    var whiteboardCopy = whiteboard.DeepCopy (pageSet);
                                    whiteboardCopy.Save ();
                                    whiteboardCopy.UpdateSyncValue (whiteboard.SyncValue);
                                }
                            } else if (token.SyncIdentifier.Type.Equals(pageSetPropertiesType)) {
                                // Properties can only be replaced, never deleted, so a deletion
                                // token for them is rejected. No sync value comparison is made for
                                // properties, unlike the other item types.
                                if(token.Deleted) {
                                    throw new SyncChangesetException (documentId, SyncChangesetExceptionReason.ChangesetDeletingPageSetProperties);
                                }
                                // This changeset's properties are copied over the target's and
                                // saved, then stamped with the changeset's properties sync value.
                                _properties.DeepCopyToAndSave (pageSet._properties);
                                pageSet._properties.UpdateSyncValue (_properties.SyncValue);
                            } else {
                                // Any type string outside the five known kinds aborts the apply
                                // and rolls back the transaction.
                                throw new SyncChangesetException (documentId, SyncChangesetExceptionReason.ChangesetUnrecognizedIdentifier);
                            }
                        }

                        // Only after every token succeeds is the target's overall sync value moved
                        // to the changeset's to value. The next changeset must then start from
                        // that value.
                        pageSet.UpdateSyncValue (ToSyncValue);
                    });
                });
            }

            /// <summary>
            /// A factory method to create a changeset based off of a synced item token collection.
            /// Note that this will throw some exceptions if the given sync tokens are not from the page set or chronologically before
            /// the page set's current sync value.
            /// </summary>
            public static void Factory (string path, PageSet sourcePageSet, IEnumerable<SyncableItemToken> syncableItemTokens, SyncValue fromSyncValue,
                SyncValue toSyncValue, string title, string author, string device)
            {
                // Construct an index to mark the top of the pile, find out what's in the page set, and
                // discover if the changeset invalidates the base anyways
                var pageSetPropertiesSynableTokens = SyncableItemToken.Invalid;
                // The properties token is kept apart from the others, because properties are
                // written to the changeset by copy rather than by export.
                var scopableIdentifierType = SyncableItemType.PageSetProperties.ToString ();
                // A non-deleted token must match a token currently in the source, checked by set
                // lookup. Deletion tokens skip the check because their items no longer exist
                // there.
                var sourcePageSetSyncableTokens = new HashSet<SyncableItemToken>(sourcePageSet.GetSyncableItemTokens ());
                var sourcePageSetUniqueId = sourcePageSet.UniqueId.ToString ();
                var otherSyncedItemTokens = new List<SyncableItemToken> ();
                foreach(var token in syncableItemTokens) {
                    if(!token.Deleted && !sourcePageSetSyncableTokens.Contains(token)) {
                        throw new SyncChangesetException (sourcePageSetUniqueId, SyncChangesetExceptionReason.ChangesetDocumentMissingTokens);
                    }
                    if(token.SyncIdentifier.Type.Equals(scopableIdentifierType)) {
                        // At most one properties token is allowed, and a second one throws.
                        if(!pageSetPropertiesSynableTokens.SyncIdentifier.Equals(SyncIdentifier.Invalid)) {
                            throw new SyncChangesetException (sourcePageSetUniqueId, SyncChangesetExceptionReason.ChangesetMultiplePageSetProperties);
                        }
                        pageSetPropertiesSynableTokens = token;
                    } else {
                        otherSyncedItemTokens.Add (token);
                    }
                }

                // First export all items to a pageset to bootstrap the change set
                // This method ensures that properties will not go through the sync process
                sourcePageSet.ExportSyncableItems (otherSyncedItemTokens.Where(t => !t.Deleted).Select(t => t.SyncIdentifier), path, "Exported Pages", "Index", "");

                // Remove set item tokens and replace them with the given tokens
                using (PageSet changeSet = new PageSet(path, null, null)) {
                    // The export wrote its own sync data for the exported items. It is cleared so
                    // that the changeset holds exactly the given tokens, including deletion tokens
                    // that have no exported item behind them.
                    changeSet.Execute (SyncData.Clear);
                    foreach(var token in otherSyncedItemTokens) {
                        // Unlike ApplyTo, both a non-GUID identifier and an unknown type name are
                        // reported as an invalid item token, and the changeset file is left partly
                        // written.
                        if(!Guid.TryParse(token.SyncIdentifier.UniqueId, out Guid syncedItemUniqueId)) {
                            throw new SyncChangesetException (sourcePageSetUniqueId, SyncChangesetExceptionReason.ChangesetInvalidItemToken);
                        }
                        if(!Enum.TryParse(token.SyncIdentifier.Type, out SyncableItemType syncableItemType)) {
                            throw new SyncChangesetException (sourcePageSetUniqueId, SyncChangesetExceptionReason.ChangesetInvalidItemToken);
                        }
                        // The token timestamp is read as a tick count in UTC.
                        var syncedItemTimestamp = new DateTime (token.SyncValue.Timestamp, DateTimeKind.Utc);
                        var tokenSyncData = SyncData.Factory (syncableItemType, syncedItemUniqueId, syncedItemTimestamp, token.SyncValue.SyncHash, token.Deleted, token.Description);
                        // Each token is written through its own Execute call rather than in one
                        // batch.
                        changeSet.Execute ((SQLiteConnection db) => SyncData.Update (db, tokenSyncData));
                    }

                    // If properties are also to be synced, replace them.
                    if(!pageSetPropertiesSynableTokens.SyncIdentifier.Equals(SyncIdentifier.Invalid)) {
                        // Properties are copied only when a properties token was given. The copy
                        // is stamped with the token's sync value, and a matching sync data row is
                        // written with the fixed properties id, a non-deleted flag and a fixed
                        // description.
                        sourcePageSet._properties.DeepCopyToAndSave (changeSet._properties);
                        changeSet._properties.UpdateSyncValue (pageSetPropertiesSynableTokens.SyncValue);

                        // Overwrite the deep copied attributes
                        var pageSetPropertiesIdentifier = PageSetProperties.PageSetPropertiesUniqueId;
                        var pageSetPropertiesTimestamp = new DateTime (pageSetPropertiesSynableTokens.SyncValue.Timestamp, DateTimeKind.Utc);
                        var pageSetPropertiesTokenSyncData = SyncData.Factory (SyncableItemType.PageSetProperties, pageSetPropertiesIdentifier, pageSetPropertiesTimestamp, pageSetPropertiesSynableTokens.SyncValue.SyncHash, false, "Page Set Settings");
                        changeSet.Execute ((SQLiteConnection db) => SyncData.Update (db, pageSetPropertiesTokenSyncData));
                    }

                    // Store meta-data about the change set
                    var changeSetProperties = ChangeSetProperties.Factory (sourcePageSet.UniqueId, fromSyncValue, toSyncValue, title, author, device);
                    // ChangeSetProperties gets its own table in the changeset file with a single
                    // row carrying the source id, both sync values and the descriptive fields.
                    // IsChangeSet detects a changeset by this table's presence.
                    changeSet.Execute ((SQLiteConnection db) =>
                    {
                        db.CreateTable<ChangeSetProperties> ();
                        db.Insert (changeSetProperties);
                    });

                    // Invoked with an empty delegate before the using block disposes the changeset
                    // page set.
                    changeSet.ExecuteClosed (delegate () { });
                }
            }

            /// <summary>
            /// Returns an instance of the changeset at the given file path.
            /// </summary>
            public static ChangeSet Open (string changeSetPath)
            {
                // Existence is checked through the IFileStore resolved from the container. A
                // missing file throws ChangesetNotFound with a null document id, since no id is
                // known before the file is opened.
                var fileStore = CoreIoc.Provider.Resolve<IFileStore> ();
                if(!fileStore.Exists (changeSetPath)) {
                    throw new SyncChangesetException (null, SyncChangesetExceptionReason.ChangesetNotFound);
                }
                return new ChangeSet (changeSetPath);
            }

            /// <summary>
            /// The TableColumn used to look up changeset page sets.
            /// </summary>
            private static readonly TableColumn ChangeSetPropertiesTargetPageSetUniqueIdTc
                    = TableColumn.Factory <ChangeSetProperties, Guid> (csp => csp.TargetPageSetUniqueId);

            /// <summary>
            /// Returns if the given connection to a page set is a change set type.
            /// </summary>
            private bool IsChangeSet ()
            {
                // Counts sqlite_master entries of type table whose name equals the
                // ChangeSetProperties table name. A count of exactly 1 means the file is a
                // changeset.
                return Execute (db => {
                    return db.ExecuteScalar<int> (
                        "SELECT COUNT(name) FROM sqlite_master WHERE type = ? AND name = ?",
                        new object [] { "table", ChangeSetPropertiesTargetPageSetUniqueIdTc.TableName }) == 1;
                }); ;
            }

            /// <summary>
            /// Builds the text by concatenation, with a banner, the title, author and device, then
            /// one block per token giving its type and description, a DELETED marker for deletions
            /// and the modification time. An empty token list produces just the header, "Changes:"
            /// and the closing banner.
            /// </summary>
            public string GetFormattedMetadata()
            {
                var metaHeader = "====================================================\n";
                metaHeader += "Sync Change Set Info\n\n";
                metaHeader += "Page Set Title: " + Title + "\n";
                metaHeader += "Author: " + Author + "\n";
                metaHeader += "Device: " + Device + "\n\n";

                metaHeader += "Changes:\n";
                foreach(var token in GetChangeSetSyncableItemTokens()) {
                    metaHeader += "\n";
                    metaHeader += ("Type: " + token.SyncIdentifier.Type + "\n");
                    metaHeader += ("Description: " + token.Description + "\n");
                    if(token.Deleted) {
                        metaHeader += "DELETED\n";
                    }
                    // The stored UTC ticks are shown in the device's local time zone, so the same
                    // changeset prints different times on differently configured devices.
                    metaHeader += string.Format ("Modified On: {0}\n", new DateTime (token.SyncValue.Timestamp, DateTimeKind.Utc).ToLocalTime());
                }

                metaHeader += "====================================================\n\n";
                return metaHeader;
            }
        }

        #endregion
    }
}
