using System.Collections.Generic;

namespace Snap.Core.DataModel
{
    /// <summary>
    /// Several edit operations done, undone and saved as one; enumerates them in order.
    /// </summary>
    public interface IBatchEditOperation : IEditOperation, IEnumerable<IEditOperation>
    {
    }
}
