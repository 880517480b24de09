/*
 * Draggable-item contract with its host, dragging flag, touch point, view, autoscroll flag and
 * cancellation, plus an internal vertical scroll direction enum.
 */
using Snap.Core.Common;
using Snap.Core.Logging;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public interface IDraggable<TView>
    {
        IDragHost<IDraggable<TView>> DragHost { get; set; }

        bool Dragging { get; }

        Point TouchPoint { get; }

        TView View { get; }

        bool CanAutoscroll { get; }

        void CancelDragging();
    }

    enum ScrollDirection
    {
        None,
        Down,
        Up
    }
}
