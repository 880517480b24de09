// Win2D stand-in (renderer not rebuilt): a XAML control that runs its Draw handlers when it is
// loaded, resized or invalidated; their drawing shows nothing.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasControl : UserControl, ICanvasResourceCreator
    {
        private bool _isDrawPending;

        public CanvasControl()
        {
            Loaded += (s, e) => Invalidate();
            SizeChanged += (s, e) => Invalidate();
        }

        public CanvasDevice Device => CanvasDevice.GetSharedDevice();

        public Color ClearColor { get; set; }

        public Size Size => new Size(ActualWidth, ActualHeight);

        public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs> Draw;

        /// <summary>
        /// Asks for a redraw; several requests before it runs give one.
        /// </summary>
        public void Invalidate()
        {
            if (_isDrawPending)
            {
                return;
            }

            _isDrawPending = DispatcherQueue != null && DispatcherQueue.TryEnqueue(RunDraw);
        }

        public void RemoveFromVisualTree()
        {
            if (VisualTreeHelper.GetParent(this) is Panel panel)
            {
                panel.Children.Remove(this);
            }

            Draw = null;
        }

        private void RunDraw()
        {
            _isDrawPending = false;
            using var drawingSession = new CanvasDrawingSession(Device);
            Draw?.Invoke(this, new CanvasDrawEventArgs(drawingSession));
        }
    }
}
