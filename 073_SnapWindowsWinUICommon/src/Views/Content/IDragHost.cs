/*
 * Drag host callbacks: a host can refuse to start a drag, adjust a proposed offset in place
 * through ref, and learn whether the drag ended cancelled.
 */
using System.Numerics;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public interface IDragHost<TDraggable>
    {
        bool HasCapture { get; }

        bool ShouldBeginDragging(TDraggable draggable);

        void WillBeginDragging(TDraggable draggable);

        void ValidateDragOffset(TDraggable draggable, ref Point offset);

        void DidDrag(TDraggable draggable, Point offset);

        void DidEndDragging(TDraggable draggable, bool cancelled);
    }
}
