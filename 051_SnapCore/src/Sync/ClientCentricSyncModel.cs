using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Sync
{
    public static class ClientCentricSyncModel
    {
        public interface ISyncableClientDocument : ISyncableDocument, ISyncableItem, ISyncableItemCollection
        {
            string SyncServerIdentifier { get; }

            void InitializeSynchronization(string syncServerIdentifier);

            IEnumerable<SyncableItemToken> GetDirtySyncableItemTokens();
        }
        
        /// <summary>
        /// This is an algorithm that can compute the change to be applied on the client side and the change to be applied
        /// on the server side in order to synchronize two arbitrary client and server documents.
        /// Note: this algorithm assumes that all client changes from the previous sync must also be uploaded this round.
        /// It would be possible to make this a parameter with a relaxed requirement, but I don't think this is needed.
        /// One implication of this is that if two clients are improperly overwriting each other's changes, the server will
        /// get stuck in a state where it pushes down every non-user change on syncs, but users won't see anything.
        /// </summary>
        public static void ComputeChangeSetTokens(IEnumerable<SyncableItemToken> clientTokens, IEnumerable<SyncableItemToken> dirtyClientTokens, IEnumerable<SyncableItemToken> serverTokens,
            out IReadOnlyList<SyncableItemToken> clientChangeSetTokens, out IReadOnlyList<SyncableItemToken> serverChangeSetTokens)
        {
            // Index all tokens
            var indexedServerTokens = serverTokens.ToDictionary(token => token.SyncIdentifier, token => token);
            // Each input may hold a SyncIdentifier at most once. ToDictionary throws
            // ArgumentException on a duplicate.
            var indexedClientTokens = clientTokens.ToDictionary(token => token.SyncIdentifier, token => token);
            var indexedDirtyClientTokens = dirtyClientTokens.ToDictionary(token => token.SyncIdentifier, token => token);

            // Classify ids based on which side exists
            var commonIdentifiers = new HashSet<SyncIdentifier>(indexedServerTokens.Keys.Where(id => indexedClientTokens.ContainsKey(id)));
            // Dirty ids on both sides are updates. The other dirty ids split by side: client-only
            // means a local addition, server-only means a local deletion. Dirty ids on neither
            // side are dropped.
            var identifiersToUpdateOnServer = new HashSet<SyncIdentifier>(indexedDirtyClientTokens.Keys.Where(id => commonIdentifiers.Contains(id)));
            var identifiersToAddToServer = new HashSet<SyncIdentifier>(indexedDirtyClientTokens.Keys.Where(id => indexedClientTokens.ContainsKey(id) && !identifiersToUpdateOnServer.Contains(id)));
            var identifiersToDeleteFromServer = new HashSet<SyncIdentifier>(indexedDirtyClientTokens.Keys.Where(id => indexedServerTokens.ContainsKey(id) && !identifiersToUpdateOnServer.Contains(id)));

            // Extract ids unnecessary for syncing.
            var unnecessaryIdentifiers = commonIdentifiers.Where(id => !identifiersToUpdateOnServer.Contains(id));
            // Ids the client did not touch follow the server. Common ones may update the client,
            // server-only ones are added to it, and client-only ones are deleted from it.
            var unnecessaryServerIdentifiers = indexedServerTokens.Keys.Where(id => !commonIdentifiers.Contains(id) && !identifiersToDeleteFromServer.Contains(id));
            var unnecesssaryClientIdentifiers = indexedClientTokens.Keys.Where(id => !commonIdentifiers.Contains(id) && !identifiersToAddToServer.Contains(id));

            // Compute change set from tokens
            var serverAdditions = identifiersToAddToServer.Select(id => indexedClientTokens[id]);
            // An update is sent only when the dirty value differs from the server's, and it
            // carries the dirty token.
            var serverUpdates = identifiersToUpdateOnServer
                                .Select(id => indexedDirtyClientTokens[id])
                                .Where(token => !token.SyncValue.Equals(indexedServerTokens[token.SyncIdentifier].SyncValue));
            // Deletions are copies of the server token, rebuilt with the third constructor
            // argument set to true.
            var serverDeletions = identifiersToDeleteFromServer.Select(id => indexedServerTokens[id])
                                                               .Select(token => new SyncableItemToken(token.SyncIdentifier, token.SyncValue, true, token.Description));
            // The lazy queries run here, once, giving additions, then updates, then deletions.
            // Example: client {A,B,C}, dirty {A,C,D} and server {A,B,D,E} give server changes add
            // C, update A (if the values differ) and delete D. They give client changes add E and
            // update B (if the values differ).
            serverChangeSetTokens = new List<SyncableItemToken>(serverAdditions.Concat(serverUpdates).Concat(serverDeletions));

            var clientAdditions = unnecessaryServerIdentifiers.Select(id => indexedServerTokens[id]);
            var clientUpdates = unnecessaryIdentifiers
                                .Select(id => indexedServerTokens[id])
                                .Where(token => !token.SyncValue.Equals(indexedClientTokens[token.SyncIdentifier].SyncValue));
            var clientDeletions = unnecesssaryClientIdentifiers.Select(id => indexedClientTokens[id])
                                                               .Select(token => new SyncableItemToken(token.SyncIdentifier, token.SyncValue, true, token.Description));
            clientChangeSetTokens = new List<SyncableItemToken>(clientAdditions.Concat(clientUpdates).Concat(clientDeletions));
        }

        /// <summary>
        /// Computes the changeset when the server has changed.
        /// </summary>
        /// <param name="clientTokens">The SyncableItemTokens of the mobile device.</param>
        /// <param name="serverTokens">The SyncableItemTokens of the server.</param>
        public static IReadOnlyList<SyncableItemToken> ComputeServerKingMeTokens(IEnumerable<SyncableItemToken> clientTokens, IEnumerable<SyncableItemToken> serverTokens)
        {
            // Makes the server match the client outright. Dirty state is not consulted, and every
            // difference is resolved in the client's favour. Duplicate ids throw here too.
            var indexedServerTokens = serverTokens.ToDictionary(token => token.SyncIdentifier, token => token);
            var indexedClientTokens = clientTokens.ToDictionary(token => token.SyncIdentifier, token => token);

            var commonIdentifiers = new HashSet<SyncIdentifier>(indexedServerTokens.Keys.Where(id => indexedClientTokens.ContainsKey(id)));
            // These exclude every common id, so the filter that follows reduces to the common ids.
            var identifiersToDeleteFromServer = indexedServerTokens.Keys.Where(id => !commonIdentifiers.Contains(id));
            
            var unnecessaryIdentifiers = indexedClientTokens.Keys.Where(id => commonIdentifiers.Contains(id) && !identifiersToDeleteFromServer.Contains(id));
            var unnecessaryServerIdentifiers = indexedClientTokens.Keys.Where(id => !commonIdentifiers.Contains(id));


            // Client-only tokens become additions. Common ids with a differing client value become
            // updates carrying the client token.
            var clientAdditions = unnecessaryServerIdentifiers.Select(id => indexedClientTokens[id]);
            var clientUpdates = unnecessaryIdentifiers
                                .Select(id => indexedClientTokens[id])
                                .Where(token => !token.SyncValue.Equals(indexedServerTokens[token.SyncIdentifier].SyncValue));
            // Server-only tokens are marked like the deletions above. Example: client {A,B} and
            // server {B,C} yield add A, update B if the values differ, and delete C.
            var clientDeletions = identifiersToDeleteFromServer.Select(id => indexedServerTokens[id])
                                                               .Select(token => new SyncableItemToken(token.SyncIdentifier, token.SyncValue, true, token.Description));
            
            return new List<SyncableItemToken>(clientAdditions.Concat(clientUpdates).Concat(clientDeletions));
        }
    }
}
