/*
 * Orders change sets into one chain in which each set's ToSyncValue is the next set's
 * FromSyncValue, growing outward from an arbitrary starting set.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Sync.Impl;

namespace Snap.Core.Sync
{
    public static class ChangeSetInfoExtensions
    {
        /// <summary>
        /// Takes an unordered stream of change sets and orders them such that they can be applied in succession.
        /// </summary>
        public static IReadOnlyList<IChangeSetInfo> Order(this IEnumerable<IChangeSetInfo> changeSetInfos)
        {
            // ToDictionary throws on a repeated FromSyncValue here, or a repeated ToSyncValue on
            // the next line, so no two sets may share an end.
            var indexedByPrevious = changeSetInfos.ToDictionary(changeSetInfo => changeSetInfo.FromSyncValue, changeSetInfo => changeSetInfo);
            var indexedByNext = indexedByPrevious.Values.ToDictionary(changeSetInfo => changeSetInfo.ToSyncValue, changeSetInfo => changeSetInfo);

            var orderedChangeSetInfos = new List<IChangeSetInfo>();
            if (indexedByPrevious.Count == 0)
                return orderedChangeSetInfos;

            // Dictionary order does not make this the earliest set, so the loop extends the chain
            // both ways.
            orderedChangeSetInfos.Add(indexedByPrevious.Values.First());

            while (orderedChangeSetInfos.Count < indexedByPrevious.Count)
            {
                // Example: with 0→1, 1→2, 2→3 and start 1→2, this step adds 2→3, then finds
                // nothing for 3, so 0→1 is prepended.
                if (indexedByPrevious.TryGetValue(orderedChangeSetInfos.Last().ToSyncValue, out var nextChangeSetInfo))
                {
                    orderedChangeSetInfos.Add(nextChangeSetInfo);
                }
                else if (indexedByNext.TryGetValue(orderedChangeSetInfos.First().FromSyncValue, out var previousChangeSetInfo))
                {
                    orderedChangeSetInfos.Insert(0, previousChangeSetInfo);
                }
                else
                {
                    // Reached when neither end links to a remaining set, such as with two separate
                    // chains.
                    throw new SyncChangesetException(null, SyncChangesetExceptionReason.ChangesetSortUnlinked);
                }
            }
            
            return orderedChangeSetInfos;
        }
    }
}
