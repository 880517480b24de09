/*
 * Holds the outcome of one sync change computation: a status, the current sync value, and
 * optionally the server and client token lists and an error text.
 */
using System.Collections.Generic;

namespace Snap.Core.Sync.Impl
{
    public class SyncChangeSetInfo
    {
        /// <summary>
        /// Token lists and error default to null, so readers must null-check them when only status
        /// and value are given.
        /// </summary>
        public SyncChangeSetInfo(SyncChangeStatus status, SyncValue currentSyncValue, IReadOnlyList<SyncableItemToken> serverChangeSetTokens = null,
            IReadOnlyList<SyncableItemToken> clientChangeSetTokens = null, string error = null)
        {
            this.SyncChangeStatus = status;
            this.CurrentSyncValue = currentSyncValue;
            this.ServerChangeSetTokens = serverChangeSetTokens;
            this.ClientChangeSetTokens = clientChangeSetTokens;
            this.Error = error;
        }

        public SyncChangeStatus SyncChangeStatus { get; }
        public SyncValue CurrentSyncValue { get; }
        public IReadOnlyList<SyncableItemToken> ServerChangeSetTokens { get; }
        public IReadOnlyList<SyncableItemToken> ClientChangeSetTokens { get; }
        
        public string Error { get; }

    }
}
