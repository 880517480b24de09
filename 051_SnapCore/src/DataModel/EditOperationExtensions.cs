using System.Collections.Generic;
using System.Collections.Immutable;
using Snap.Core.Common;
using Snap.Core.Utilities;

namespace Snap.Core.DataModel;

public static class EditOperationExtensions
{
    /// <summary>
    /// Calls persist on each edit operation in turn in the <see cref="IReadOnlyList{IEditOperation}"/>, from the
    /// last operation to the first.
    /// This is necessary in certain cases, e.g. for the AddToPositionOperation it is necessary to add the last
    /// element first otherwise the index of successive elements will change as we add items.
    /// </summary>
    public static void ReversePersist(this IReadOnlyList<IEditOperation> operations)
    {
        // Runs from last to first: for [a, b, c] the order is c, b, a. An empty list does nothing.
        for (var i = operations.Count - 1; i >= 0; i--)
        {
            var operation = operations[i];
            operation.Persist();
        }
    }
}
