/*
 * Caches each pageset's sync permissions as SyncPermissionsEntry rows in a SQLite file belonging
 * to one user. AddOrUpdateEntryAsync is the only path that contacts the server: it fetches fresh
 * permissions through SyncHelper, then inserts, updates, downgrades or deletes the row. The query
 * methods read only the cached row. Each save or removal that does not throw raises
 * PermissionsUpdated. Database errors in reads, saves and removals are swallowed, so a failing
 * store behaves as if no entry exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Interop;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.Sync;
using Snap.Core.EntityModel;

namespace Snap.Core.Services
{
    /// <summary>
    /// Entries loaded here are bound back to this instance, so their own Save and Remove run
    /// through the same connection.
    /// </summary>
    public class SqliteSyncPermissionsCache : ConnectionOwner<SQLiteConnection>, ISyncPermissionsCache
    {
        /// <summary>
        /// Raised after a save or a removal; on removal the info may be null.
        /// </summary>
        public event OnSyncPermissionsUpdated PermissionsUpdated;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SqliteSyncPermissionsCache(IUser owner, string filePath)
        {
            _ownerUser = owner;
            _filePath = filePath;
            _quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();
            // Both services are resolved once, here, so they must already be registered before
            // construction.
            _syncServer = CoreIoc.Provider.Resolve<ISyncServer>();

            //Database create
            _createOnFirstUse = !File.Exists(filePath);
        }
        #endregion

        /// <summary>
        /// Downloads Updated Sync Permissions and caches them
        /// </summary>
        public async Task<OperationResult<SyncPermissionsInfo>> AddOrUpdateEntryAsync(Guid pageSetUniqueId, CancellationToken cancellationToken = default)
        {
            // Note that if we make a new entry, and there is an issue getting the sync permissions, we need to delete the new entry in case we are interrupted (connectivity drop, etc)
            var entry = TryGetSyncPermissions(pageSetUniqueId);

            // This default is returned when the user is logged out and no entry exists.
            var currentSyncPermissions = new SyncPermissionsInfo();
            // First, if the user is not logged in, then there is no harm in doing nothing
            if (!_ownerUser.IsLoggedIn)
            {
                // When logged out, an existing row is marked unauthorized and saved, keeping its
                // owner and permissions, and the result carries a NoToken error.
                if (entry != null)
                    DowngradeEntry(entry, out currentSyncPermissions);

                return new OperationResult<SyncPermissionsInfo>(currentSyncPermissions, new BritezaError("QuadaDorErrorCode_NoToken", new AuthorizationException(AuthorizationErrorReason.NoToken, "Not logged in")));
            }

            var result = await SyncHelper.GetSyncPermissionsInfo(pageSetUniqueId, _ownerUser.Settings.MyTbdEmailAddress, _syncServer, _quadaDorApi, cancellationToken, true);
            // An error occurred
            if (!result.Success)
            {
                // Only an authorization failure downgrades an existing row. Any other failure
                // returns the error and leaves the cache untouched, so a connectivity drop does
                // not revoke access.
                if (entry != null && result.Error.TranslatedException is AuthorizationException)
                {
                    DowngradeEntry(entry, out currentSyncPermissions);
                    return new OperationResult<SyncPermissionsInfo>(currentSyncPermissions, result.Error);
                }

                return result;
            }

            // A new entry is created only after a successful fetch, so a failed lookup never
            // leaves a fresh row behind.
            if(entry == null)
                entry = new SyncPermissionsEntry(this) {PageSetUniqueId = pageSetUniqueId};

            currentSyncPermissions = result.Value;

            // If the pageset is no longer synced, remove the entry
            if (currentSyncPermissions.State == SyncState.NotSynced)
            {
                // NotSynced deletes the row, even one just created in memory that was never saved,
                // and the event still fires with the NotSynced info.
                RemoveEntry(pageSetUniqueId, currentSyncPermissions);
                return result;
            }

            // Save the value
            entry.Update(currentSyncPermissions);
            // Save inserts when Id is 0 and updates otherwise, stamping LastUpdated in both cases.
            TrySaveEntry(entry, currentSyncPermissions);
            return result;
        }
        
        public bool IsSynced(Guid pageSetUniqueId)
        {
            // "Synced" here means only that a cached row exists; neither its state nor its
            // authorization is checked.
            return TryGetSyncPermissions(pageSetUniqueId) != null;
        }

        public bool IsOwner(Guid pageSetUniqueId)
        {
            // This private overload compares only the owner's email, ignoring case.
            // SyncPermissionsInfo.IsOwner also accepts a username.
            return IsOwner(_ownerUser.Settings.MyTbdEmailAddress, TryGetSyncPermissions(pageSetUniqueId));
        }
        /// <summary>
        /// Determines whether or not the current user is authorized to sync the pageset
        /// </summary>
        /// <param name="pageSetUniqueId"></param>
        /// <returns></returns>
        public bool IsAuthorized(Guid pageSetUniqueId)
        {
            var entry = TryGetSyncPermissions(pageSetUniqueId);
            return entry != null && entry.AuthorizedForSync;
        }

        public string GetOwnerEmailAddress(Guid pageSetUniqueId)
        {
            return TryGetSyncPermissions(pageSetUniqueId)?.Owner?.Email;
        }

        public IReadOnlyList<QuadaDorUser> GetSyncPermissions(Guid pageSetUniqueId)
        {
            return TryGetSyncPermissions(pageSetUniqueId)?.SyncPermissions;
        }

        public bool IsShared(Guid pageSetUniqueId)
        {
            var entry = TryGetSyncPermissions(pageSetUniqueId);
            // With no row, the pageset counts as not shared.
            if (entry == null)
                return false;

            // A user who is not the owner only sees the pageset through sharing. For the owner, it
            // is shared only when the permissions list has at least one user.
            if (!IsOwner(_ownerUser.Settings.MyTbdEmailAddress, entry))
                return true;

            return entry.SyncPermissions != null && entry.SyncPermissions.Count > 0;
        }

        public void RemoveEntry(Guid pageSetUniqueId, SyncPermissionsInfo permissionsInfo = null)
        {
            try
            {
                // The id is passed in its string form, the same form the lookup query uses.
                Execute(db => db.ExecuteScalar<SyncPermissionsEntry>($"DELETE FROM {nameof(SyncPermissionsEntry)} WHERE {nameof(SyncPermissionsEntry.PageSetUniqueId)}=?", pageSetUniqueId.ToString()));
                // The event fires after the delete whether or not a row matched.
                PermissionsUpdated?.Invoke(pageSetUniqueId, permissionsInfo);
            }
            catch (Exception)
            {
            }
        }

        public async Task UpdateAsync(IEnumerable<Guid> pageSetIds, CancellationToken cancellationToken = new CancellationToken())
        {
            if (pageSetIds == null)
                return;

            var pageSetIdList = pageSetIds as IList<Guid> ?? pageSetIds.ToList();
            foreach (var pageSetId in pageSetIdList)
            {
                // Pagesets are refreshed one at a time, and each result is discarded.
                await AddOrUpdateEntryAsync(pageSetId, cancellationToken);
            }
        }

        private void TrySaveEntry(SyncPermissionsEntry entry, SyncPermissionsInfo permissionsInfo)
        {
            try
            {
                // The event fires whenever Save does not throw, whatever value it returns.
                entry.Save();
                PermissionsUpdated?.Invoke(entry.PageSetUniqueId, permissionsInfo);
            }
            catch (Exception)
            {
            }
        }

        private SyncPermissionsEntry TryGetSyncPermissions(Guid pageSetId)
        {
            try
            {
                var query = $"SELECT * FROM {nameof(SyncPermissionsEntry)} WHERE {nameof(SyncPermissionsEntry.PageSetUniqueId)}=? LIMIT 1";
                // LIMIT 1 with FirstOrDefault yields null when there is no row.
                var entry = Execute(db => db.Query<SyncPermissionsEntry>(query, pageSetId.ToString())).FirstOrDefault();
                // Rows built by the query have no connection owner, and Save on such an entry
                // returns true without writing, so this binding must come before any save.
                entry?.__InternalSetConnectionOwner(this);
                return entry;
            }
            catch (Exception)
            {
                // A read error is reported as "no entry".
                return null;
            }
        }

        private static SyncPermissionsInfo ToSyncPermissionsInfo(SyncPermissionsEntry entry)
        {
            // State is Unknown because this info is built from the cache without asking the sync
            // server, and CurrentSyncValue stays unset.
            return new SyncPermissionsInfo
            {
                State = SyncState.Unknown,
                AuthorizedForSync = entry.AuthorizedForSync,
                Owner = entry.Owner,
                SyncPermissions = entry.SyncPermissions,
            };
        }

        private static bool IsOwner(string usernameOrEmail, SyncPermissionsEntry entry)
        {
            // A null or empty name, or no known owner, is never an owner.
            if (string.IsNullOrEmpty(usernameOrEmail) || entry?.Owner == null)
                return false;

            return string.Equals(entry.Owner.Email, usernameOrEmail, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disables the ability to sync a pageset
        /// </summary>
        /// <param name="syncPermissionsEntry"></param>
        /// <param name="syncPermissionsInfo"></param>
        private void DowngradeEntry(SyncPermissionsEntry syncPermissionsEntry, out SyncPermissionsInfo syncPermissionsInfo)
        {
            // Note: Additional protections could be put in place, but most likely this will only be an issue if a user is logged out
            // In which case, we can not be 100% certain which account logged out
            syncPermissionsEntry.AuthorizedForSync = false;
            syncPermissionsInfo = ToSyncPermissionsInfo(syncPermissionsEntry);
            TrySaveEntry(syncPermissionsEntry, syncPermissionsInfo);
        }
        #region Nested Classes and Private Variables

        protected override SQLiteConnection OpenConnection()
        {
            var conn = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), _filePath, true);
            // The table is created only on the first connection, and only if the file did not
            // exist when the cache was constructed; an existing file is expected to hold the table
            // already.
            if (_createOnFirstUse)
            {
                conn.CreateTable<SyncPermissionsEntry>();
                _createOnFirstUse = false;
            }

            return conn;
        }

        private readonly string _filePath;
        private readonly QuadaDorApi _quadaDorApi;
        private readonly IUser _ownerUser;
        private readonly ISyncServer _syncServer;
        /// <summary>
        /// Cleared after the first connection creates the table, so later connections skip
        /// creation.
        /// </summary>
        private bool _createOnFirstUse;

        #endregion //Nested Classes
    }
}
