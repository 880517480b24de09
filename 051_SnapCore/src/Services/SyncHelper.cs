using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Sync;
using Snap.Core.Sync.Impl;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.EntityModel;

namespace Snap.Core.Services
{
    public static class SyncHelper
    {
        /// <summary>
        /// Builds the info in stages: sync value, owner, then editors for the owner. On failure the
        /// partly filled status is returned alongside the error.
        /// </summary>
        public static async Task<OperationResult<SyncPermissionsInfo>> GetSyncPermissionsInfo(Guid pageSetId, string usernameOrEmail, ISyncServer syncServer, QuadaDorApi quadaDorApi, CancellationToken cancellationToken = default, bool autoAcceptShareRequest = true)
        {
            var status = new SyncPermissionsInfo();
            // We are always expecting to check this document's existence against sync, so ask for a case where sync may be missing
            var documentSyncValueResult = await SnapSyncClient.TrySyncOperation(() => syncServer.GetDocumentCurrentSyncValueAsync(pageSetId.ToString(), cancellationToken));
            // Both failure paths leave AuthorizedForSync false, its default.
            if (!documentSyncValueResult.Success)
            {
                // Note that GetDocumentCurrentSync won't throw a document forbidden exception, which is good,
                // as we need to check QuadaDor for the sync permissions
                if (documentSyncValueResult.Error.TranslatedException is AuthorizationException)
                {
                    status.AuthorizedForSync = false;
                    return new OperationResult<SyncPermissionsInfo>(status, documentSyncValueResult.Error);
                }

                // Sync failed, but we also don't know with certainty if we are authorized to view this
                return new OperationResult<SyncPermissionsInfo>(status, documentSyncValueResult.Error);
            }

            // A null sync value is a success with State NotSynced; the cache deletes its row on
            // this.
            if (documentSyncValueResult.Value == null)
            {
                // As far as we know, this document is not synced (despite having a sync permissions entry saying it is)
                // This probably means we stopped sync in a way that doesn't notify sync permissions (like settings reset)
                // We could still be authorized, we just also don't know that value so give it a default, as we don't want to
                // wrongly cut off access in case the pageset isn't synced yet (which isn't our business anyhow)
                status.State = SyncState.NotSynced;
                return new OperationResult<SyncPermissionsInfo>(status, null);
            }

            // Otherwise, we can extract sync value, and it's also safe to assume sync permissions (the pageset owner, etc).
            status.CurrentSyncValue = documentSyncValueResult.Value;
            status.State = SyncState.Synced;
            try
            {
                // Any failure here other than a forbidden document returns the error with State
                // already Synced and CurrentSyncValue set.
                status.Owner = await quadaDorApi.GetSyncPageSetOwnerAsync(pageSetId.ToString(), cancellationToken);

                // Note that this doesn't determine authorization, as getting this information is done even for non-shared pagesets
                // To determine authorization, we would need another query to QuadaDor (SyncPermissions query)
                status.AuthorizedForSync = true;
            }
            catch (Exception ex)
            {
                // In the case of a 403, we have a special case. Either try to accept the share request (if all implicit parameters exist),
                // or notify that we are not authorized
                // Authorization (QuadaDor) will send 403 as well
                var quadaDorEx = QuadaDor.MaybeTranslateQuadaDorException(ex);
                // A forbidden owner lookup counts as authorized only if a pending share invitation
                // is found and accepted; Owner then stays null.
                if (quadaDorEx is SyncDocumentException syncDocumentException && syncDocumentException.Reason == SyncDocumentExceptionReason.DocumentForbidden)
                    status.AuthorizedForSync = autoAcceptShareRequest && await AutoAcceptShareRequestIfAvailable(pageSetId, quadaDorApi, cancellationToken);
                else
                    return new OperationResult<SyncPermissionsInfo>(status, SnapSyncClient.FactoryError(ex) ?? new BritezaError("SyncError_Unknown", ex));
            }

            // If the user is logged in, and is the owner, we want to pull the sync permissions as well
            if (status.IsOwner(usernameOrEmail))
            {
                // Only the owner fetches editors; for everyone else SyncPermissions stays null. A
                // failure here returns the error but keeps the owner found above.
                var syncPermissionsResult = await QuadaDor.TryOperation(() => quadaDorApi.GetSyncPermissionsAsync(pageSetId.ToString(), cancellationToken));
                if (!syncPermissionsResult.Success)
                    return new OperationResult<SyncPermissionsInfo>(status, syncPermissionsResult.Error);

                status.SyncPermissions = syncPermissionsResult.Value;
            }

            return new OperationResult<SyncPermissionsInfo>(status, null);
        }

        private static async Task<bool> AutoAcceptShareRequestIfAvailable(Guid pageSetId, QuadaDorApi quadaDorApi, CancellationToken cancellationToken)
        {
            // Any failed step, whether listing, matching or accepting, yields false rather than an
            // error.
            var gettingRequestsResult = await QuadaDor.TryOperation(() => quadaDorApi.GetShareRequestsAsync(cancellationToken));
            if (gettingRequestsResult.Success)
            {
                // Only accept requests that are sync actions and are for the pageset id we are interested in
                // Note that this will still find the most recent request, greatly reducing the chances of accepting an incorrect request
                var pendingShareRequest = gettingRequestsResult.Value.FirstOrDefault(request =>
                    request.Action == ShareActions.share_sync && string.Equals(request.PageSetId, pageSetId.ToString(),
                        StringComparison.OrdinalIgnoreCase));

                if (pendingShareRequest != null)
                {
                    var acceptResult = await QuadaDor.TryOperation(() =>
                        quadaDorApi.AcceptShareRequestAsync(pendingShareRequest.PageSetShareRequestId, cancellationToken));

                    if (acceptResult.Success)
                        return true;
                }
            }

            return false;
        }
    }
}
