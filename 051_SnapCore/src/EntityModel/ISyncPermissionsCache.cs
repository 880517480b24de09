/*
 * Defines a cache of sync permission info keyed by page set Guid: an async call adds or refreshes
 * an entry, synchronous queries read it, and PermissionsUpdated reports changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    public delegate void OnSyncPermissionsUpdated(Guid pageSetId, SyncPermissionsInfo permissionsInfo);

    public interface ISyncPermissionsCache : IDisposable
    {
        event OnSyncPermissionsUpdated PermissionsUpdated;

        /// <summary>
        /// Returns an OperationResult wrapping SyncPermissionsInfo and takes a CancellationToken.
        /// </summary>
        Task<OperationResult<SyncPermissionsInfo>> AddOrUpdateEntryAsync(Guid pageSetUniqueId, CancellationToken cancellationToken);

        bool IsSynced(Guid pageSetUniqueId);

        bool IsOwner(Guid pageSetUniqueId);

        bool IsAuthorized(Guid pageSetUniqueId);

        string GetOwnerEmailAddress(Guid pageSetUniqueId);

        IReadOnlyList<QuadaDorUser> GetSyncPermissions(Guid pageSetUniqueId);

        bool IsShared(Guid pageSetUniqueId);
    }
}
