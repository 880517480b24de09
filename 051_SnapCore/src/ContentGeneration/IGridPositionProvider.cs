/*
 * Supplies positions both through enumeration and through GetPositions.
 */
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration;

public interface IGridPositionProvider<out TPosition> : IEnumerable<TPosition>
{
    IEnumerable<TPosition> GetPositions ();
}
