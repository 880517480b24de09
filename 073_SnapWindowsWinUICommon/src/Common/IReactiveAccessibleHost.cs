using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Common;

/// <summary>
/// A view that holds accessible items of its own; the access methods ask it which one lies under
/// a point given in the view's coordinates.
/// </summary>
public interface IReactiveAccessibleHost
{
    /// <summary>
    /// Null when no item lies under the point.
    /// </summary>
    IReactiveAccessible? HitTest(BritezaPoint pt);
}
