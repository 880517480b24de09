using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Services;
using Snap.Core.Common;

namespace Snap.Core.Services
{
    /// <summary>
    /// Invoked when sync permissions are updated.
    /// Note that this event may be invoked if permissions were removed
    /// </summary>
    /// <param name="pageSetId">Associated <see cref="Snap.Core.EntityModel.PageSet"/> <see cref="Snap.Core.EntityModel.PageSet.UniqueId"/></param>
    /// <param name="permissionsInfo">Updated value of permissions</param>
    public delegate void OnSyncPermissionsUpdated(Guid pageSetId, SyncPermissionsInfo permissionsInfo);
    /// <summary>
    /// Events may carry null permissions info when an entry is removed without one. The shown
    /// SQLite implementation answers the query members from local rows only; the async members go
    /// online.
    /// </summary>
    public interface ISyncPermissionsCache
    {
        /// <summary>
        /// Invoked when there is a new change to the sync permissions cache
        /// </summary>
        event OnSyncPermissionsUpdated PermissionsUpdated;
        /// <summary>
        /// Adds or updates an existing entry in the cache for the given pageset
        /// </summary>
        /// <param name="pageSetUniqueId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<OperationResult<SyncPermissionsInfo>> AddOrUpdateEntryAsync(Guid pageSetUniqueId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Determines whether or not the pageset is currently synced
        /// </summary>
        /// <param name="pageSetUniqueId">The unique identifier of the pageset</param>
        /// <returns>True if the pageset is synced, otherwise false</returns>
        bool IsSynced(Guid pageSetUniqueId);

        /// <summary>
        /// Determines whether or not the currently logged in user (or generic user if not logged in) is the owner of the pageset
        /// </summary>
        /// <param name="pageSetUniqueId">The unique identifier of the pageset</param>
        /// <returns>True if the user is the pageset owner, otherwise false</returns>
        bool IsOwner(Guid pageSetUniqueId);

        /// <summary>
        /// Determines if the current user (or generic user if not logged in) is authorized to sync the pageset 
        /// </summary>
        /// <param name="pageSetUniqueId">The unique identifier of the pageset</param>
        /// <returns>True if authorized, otherwise false</returns>
        bool IsAuthorized(Guid pageSetUniqueId);

        /// <summary>
        /// Gets the email address of the owner of the <see cref="Snap.Core.EntityModel.PageSet"/>
        /// </summary>
        /// <param name="pageSetUniqueId">The unique identifier of the pageset</param>
        /// <returns>The email of the pageset owner (or null if not synced)</returns>
        string GetOwnerEmailAddress(Guid pageSetUniqueId);

        /// <summary>
        /// Gets the editors associated with a given sync document (pageset)
        /// </summary>
        /// <param name="pageSetUniqueId">The unique identifier of the pageset</param>
        /// <returns>A readonly collection of <see cref="Snap.Core.Common.QuadaDorUser"/> who are authorized to sync. Should only be available if the current user is the owner.</returns>
        IReadOnlyList<QuadaDorUser> GetSyncPermissions(Guid pageSetUniqueId);

        /// <summary>
        /// Determines whether or not the pageset is shared
        /// </summary>
        /// <param name="pageSetUniqueId">The unique identifier of the pageset</param>
        /// <returns>True if the pageset is shared, otherwise false</returns>
        bool IsShared(Guid pageSetUniqueId);

        /// <summary>
        /// Removes an entry in the the cache
        /// </summary>
        /// <param name="pageSetUniqueId"></param>
        void RemoveEntry(Guid pageSetUniqueId, SyncPermissionsInfo permissionsInfo = null);

        /// <summary>
        /// In SqliteSyncPermissionsCache, ids are refreshed one by one in order; a null sequence
        /// does nothing and per-id results are not returned.
        /// </summary>
        Task UpdateAsync(IEnumerable<Guid> pageSetIds, CancellationToken cancellationToken = new CancellationToken());
    }
}
