/*
 * Draws a dimming overlay over the window that cuts rounded holes around the elements named by a
 * linked chain of GuideHighlight steps. It places an information box in free space and links it to
 * each highlighted target with curved arrows. Size changes and GuideHighlight assignments feed
 * UpdateLayouts, which rebuilds the hole and arrow lists from the parent SnapView's element bounds
 * and then invalidates the Win2D canvas. OnDraw reads those lists to paint the overlay, any
 * adornment bitmaps and the arrows. A DummyTargetViewModel is shown as an invisible one-pixel
 * button pinned to an edge, a corner or the centre of the root canvas. OnApplyTemplate must run
 * first, because every other step needs the template parts it resolves.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.GuidedWalkthrough;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Canvas = Microsoft.UI.Xaml.Controls.Canvas;
using Size = Windows.Foundation.Size;

namespace Snap.Windows.WinUI.Common.Views.GuidedWalkthrough
{
    /// <summary>
    /// Templated overlay; the style is pulled from application resources, so it only works where
    /// "GuidedWalkthroughOverlayStyle" supplies the three named parts.
    /// </summary>
    public class GuidedWalkthroughOverlayControl : Microsoft.UI.Xaml.Controls.ContentControl, IDisposable
    {
        /// <summary>
        /// Head of the chain of highlight steps linked through Next; the metadata has no change
        /// callback, so only the CLR setter triggers a relayout.
        /// </summary>
        public static readonly DependencyProperty GuideHighlightProperty = DependencyProperty.Register(nameof(GuideHighlight),
            typeof(GuideHighlight), typeof(GuidedWalkthroughOverlayControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Describes an optional placeholder target that the control places on its root canvas.
        /// </summary>
        public static readonly DependencyProperty DummyTargetViewModelProperty = DependencyProperty.Register(nameof(DummyTargetViewModel),
            typeof(DummyTargetViewModel), typeof(GuidedWalkthroughOverlayControl),
            new PropertyMetadata(null));

        private AlertDialogView? _alertView;
        /// <summary>
        /// Colour of both the arrow bodies and the two strokes that form each arrow head.
        /// </summary>
        private readonly global::Windows.UI.Color _arrowColor = Microsoft.UI.Colors.White;

        /// <summary>
        /// Arrows computed by UpdateLayouts and drawn by OnDraw; cleared at the start of every
        /// layout pass.
        /// </summary>
        private readonly List<ArrowInfo> _arrows = new();
        /// <summary>
        /// False while a layout pass is resetting or has stopped early, which makes OnDraw paint a
        /// solid overlay with no holes.
        /// </summary>
        private bool _canDrawHighlights;
        /// <summary>
        /// Last size seen in OnSizeChanged; GuideHighlight's setter reuses it, so a highlight set
        /// before the first size event lays out against an empty size.
        /// </summary>
        private Size _currentSize;
        private CanvasControl? _drawingCanvas;
        private FrameworkElement? _dummyTarget;
        /// <summary>
        /// Lets the very first size event lay out at once instead of waiting for the timer.
        /// </summary>
        private bool _firstSize = true;
        /// <summary>
        /// Cut-outs for the current layout; each entry also caches its adornment bitmap until the
        /// next layout clears the list.
        /// </summary>
        private readonly List<HighlightRect> _highlightRects = new();
        private FrameworkElement? _infoControl;
        /// <summary>
        /// Black at alpha 180 of 255, about 71 percent opaque, for the dimmed area outside the
        /// holes.
        /// </summary>
        private readonly global::Windows.UI.Color _overlayColor = global::Windows.UI.Color.FromArgb(180, 0, 0, 0);
        private Canvas? _rootCanvas;
        /// <summary>
        /// Pending deferred layout; replaced on each size change so that only the latest one runs.
        /// </summary>
        private DispatcherTimer? _sizeTimer;
        private Window? _window;

        public GuidedWalkthroughOverlayControl()
        {
            Style = Application.Current.Resources["GuidedWalkthroughOverlayStyle"] as Style;
            // Layout maths works in left-to-right coordinates, so the overlay is forced to that
            // direction whatever its parent uses.
            FlowDirection = FlowDirection.LeftToRight;
        }

        public GuideHighlight GuideHighlight
        {
            get => (GuideHighlight)GetValue(GuideHighlightProperty);
            set
            {
                SetValue(GuideHighlightProperty, value);
                // Relayout uses the last known size; with no template applied yet, UpdateLayouts
                // returns after clearing its lists.
                UpdateLayouts(_currentSize);
            }
        }

        public DummyTargetViewModel DummyTargetViewModel
        {
            get => (DummyTargetViewModel)GetValue(DummyTargetViewModelProperty);
            set
            {
                SetValue(DummyTargetViewModelProperty, value);
                // Rebuilds the placeholder button at once; before the template is applied the call
                // returns and OnApplyTemplate repeats it.
                SetDummyTargetViewModel(DummyTargetViewModel);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops any pending layout tick and unhooks the size and draw handlers so the control no
        /// longer reacts after disposal.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sizeTimer?.Stop();
                _sizeTimer = null;
                if (_alertView is not null)
                {
                    _rootCanvas!.Children.Remove(_alertView);
                    _alertView = null;
                }

                SizeChanged -= OnSizeChanged;
                if (_drawingCanvas is not null)
                {
                    _drawingCanvas.Draw -= OnDraw;
                }
            }
        }

        /// <summary>
        /// Resolves the required template parts, throwing if any is missing, then wires events and
        /// starts the fade-in of the information box.
        /// </summary>
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rootCanvas = GetTemplateChild("PART_RootCanvas") as Canvas;
            if (_rootCanvas is null)
            {
                throw new Exception("The control is not valid without a Canvas");
            }

            _drawingCanvas = GetTemplateChild("PART_DrawingCanvas") as CanvasControl;
            if (_drawingCanvas is null)
            {
                throw new Exception("The control is not valid without a CanvasControl");
            }

            // Hooked before the remaining checks, so the canvas can draw the plain overlay even
            // while no layout has completed.
            _drawingCanvas.Draw += OnDraw;

            _infoControl = GetTemplateChild("PART_InfoControl") as FrameworkElement;
            if (_infoControl is null)
            {
                throw new Exception("The control is not valid without an information control");
            }

            // Starts hidden so the box does not flash at its default position before the 500 ms
            // fade brings it to full opacity.
            _infoControl.Opacity = 0;

            // Repeats the placeholder setup that was skipped if DummyTargetViewModel was assigned
            // before the template existed.
            SetDummyTargetViewModel(DummyTargetViewModel);
            // Subscribed only after the parts are known, because the handler resizes the drawing
            // canvas.
            SizeChanged += OnSizeChanged;

            var sb = new Storyboard();
            var da = new DoubleAnimation { From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(500)) };
            Storyboard.SetTarget(da, _infoControl);
            Storyboard.SetTargetProperty(sb, "(UIElement.Opacity)");
            sb.Children.Add(da);
            sb.Begin();
        }

        /// <summary>
        /// Replaces any earlier placeholder with a 1x1 transparent, non-hit-testable button whose
        /// DataContext is the view model; null just removes the old one.
        /// </summary>
        private void SetDummyTargetViewModel(DummyTargetViewModel? vm)
        {
            if (_rootCanvas is null)
            {
                return;
            }

            // The old placeholder is removed and disposed before a new one is made, so at most one
            // exists on the canvas.
            if (_dummyTarget is not null)
            {
                _rootCanvas.Children.Remove(_dummyTarget);
                _dummyTarget.DisposeIfDisposable();
                _dummyTarget = null;
            }

            if (vm is null)
            {
                return;
            }

            _dummyTarget = new Button
            {
                Opacity = 0,
                Width = 1,
                Height = 1,
                IsHitTestVisible = false,
                DataContext = vm
            };

            _rootCanvas.Children.Add(_dummyTarget);

            // Positioned right away using the current canvas size; later size changes reposition
            // it again.
            MaybeUpdateDummyPosition();
        }

        /// <summary>
        /// Keeps the drawing canvas the same size as the control and defers the expensive relayout
        /// to a dispatcher tick.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _currentSize = e.NewSize;
            if (_drawingCanvas is null)
            {
                return;
            }

            _drawingCanvas.Width = _currentSize.Width;
            _drawingCanvas.Height = _currentSize.Height;

            MaybeUpdateDummyPosition();

            // Restarting the timer on each event means a burst of size changes ends in a single
            // UpdateLayouts call after the burst.
            _sizeTimer?.Stop();
            _sizeTimer = new DispatcherTimer();
            _sizeTimer.Interval = new TimeSpan(10);
            // The handler reads _currentSize when it fires, so it lays out for the latest size
            // rather than the one that started the timer.
            _sizeTimer.Tick += (_, _) =>
            {
                _sizeTimer?.Stop();
                _sizeTimer = null;
                UpdateLayouts(_currentSize);
            };
            _sizeTimer.Start();

            // Without this first immediate pass the overlay would wait a tick before showing any
            // holes or the placed box.
            if (_firstSize)
            {
                UpdateLayouts(_currentSize);
                _firstSize = false;
            }
        }

        /// <summary>
        /// Paints the overlay: solid when no layout is ready, otherwise the full area minus rounded
        /// holes, then adornments, then arrows.
        /// </summary>
        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            if (!_canDrawHighlights)
            {
                args.DrawingSession.FillRectangle(new Rect(0, 0, sender.ActualWidth, sender.ActualHeight), _overlayColor);
                return;
            }

            // Starts from a rectangle of the whole control and subtracts each highlight with
            // Exclude, so the single fill leaves every hole clear.
            var geometry = CanvasGeometry.CreateRectangle(sender.Device, 0, 0, (float)ActualWidth, (float)ActualHeight);
            foreach (var highlightRect in _highlightRects)
            {
                geometry = geometry.CombineWith(
                    CanvasGeometry.CreateRoundedRectangle(sender.Device, highlightRect.Rect, highlightRect.CornerRadius,
                        highlightRect.CornerRadius),
                    Matrix3x2.Identity, CanvasGeometryCombine.Exclude);
            }

            args.DrawingSession.FillGeometry(geometry, _overlayColor);

            foreach (var highlightRect in _highlightRects)
            {
                if (highlightRect.HighlightAdornment is not null)
                {
                    // Adornment size is half the hole's shorter side, held to 100..350; a 300x120
                    // hole gives 60, raised to 100.
                    var copySize = Math.Min(highlightRect.Rect.Width, highlightRect.Rect.Height) * 0.5;
                    copySize = copySize.Clamp(100, 350);
                    // The bitmap is rasterised once per HighlightRect at the window's DPI and
                    // scale, then reused by later draws of the same layout.
                    if (highlightRect.CachedBitmap is null)
                    {
                        var composition = this.GetComposition();
                        highlightRect.CachedBitmap = sender.CreateBitmapFromVectorData(
                            composition.Dpi, composition.RasterizationScale, highlightRect.HighlightAdornment,
                            new Size(copySize, copySize).ToBritezaSize());
                    }

                    if (highlightRect.CachedBitmap is not null)
                    {
                        var imageSize = highlightRect.CachedBitmap.Size;
                        // Centres the image horizontally on the hole and puts its top edge at the
                        // hole's vertical midpoint, so it hangs into the lower half and below.
                        var x = highlightRect.Rect.Left + highlightRect.Rect.Width / 2 - imageSize.Width / 2;
                        var y = highlightRect.Rect.Bottom - highlightRect.Rect.Height / 2;
                        args.DrawingSession.DrawImage(highlightRect.CachedBitmap,
                            new Rect(x, y, imageSize.Width,
                                imageSize.Height),
                            new Rect(0, 0, imageSize.Width, imageSize.Height));
                    }
                }
            }

            // Head strokes start with a triangle cap and end round; the body path below uses the
            // reverse caps.
            var strokeStyle = new CanvasStrokeStyle
            {
                StartCap = CanvasCapStyle.Triangle,
                EndCap = CanvasCapStyle.Round
            };

            if (_arrows.Count > 0)
            {
                // All arrow bodies go into one path and are stroked once after the loop, while
                // each head is drawn as it is reached.
                var pathBuilder = new CanvasPathBuilder(sender.Device);

                foreach (var arrow in _arrows)
                {
                    pathBuilder.BeginFigure(arrow.StartPoint.X, arrow.StartPoint.Y);
                    pathBuilder.AddQuadraticBezier(
                        new Vector2(arrow.ControlPoint.X, arrow.ControlPoint.Y),
                        new Vector2(arrow.EndPoint.X, arrow.EndPoint.Y));
                    pathBuilder.EndFigure(CanvasFigureLoop.Open);

                    // Item1 is the shared tip point; Item2 and Item3 are the ends of the two head
                    // strokes.
                    var arrowTipPoints = GuidedWalkthroughOverlayHelper.GetArrowTipPoints(arrow);
                    args.DrawingSession.DrawLine(arrowTipPoints.Item1.X, arrowTipPoints.Item1.Y, arrowTipPoints.Item2.X,
                        arrowTipPoints.Item2.Y, _arrowColor, GuidedWalkthroughOverlayHelper.ArrowThickness, strokeStyle);
                    args.DrawingSession.DrawLine(arrowTipPoints.Item1.X, arrowTipPoints.Item1.Y, arrowTipPoints.Item3.X,
                        arrowTipPoints.Item3.Y, _arrowColor, GuidedWalkthroughOverlayHelper.ArrowThickness, strokeStyle);
                }

                var path = CanvasGeometry.CreatePath(pathBuilder);
                args.DrawingSession.DrawGeometry(path, _arrowColor,
                    GuidedWalkthroughOverlayHelper.ArrowThickness, new CanvasStrokeStyle
                    {
                        StartCap = CanvasCapStyle.Round,
                        EndCap = CanvasCapStyle.Triangle
                    });
            }
        }

        /// <summary>
        /// Rebuilds the holes, places the information box and computes the arrows; any early return
        /// leaves the lists empty.
        /// </summary>
        private void UpdateLayouts(Size totalSize)
        {
            _canDrawHighlights = false;
            _highlightRects.Clear();
            _arrows.Clear();
            if (_infoControl is null)
            {
                return;
            }

            // The window is looked up once and cached; without a SnapView under its content
            // nothing is laid out and holes stay off.
            _window ??= this.GetParentWindow();
            var parentView = _window?.Content.FindChild<SnapView>();
            if (parentView is null)
            {
                return;
            }

            // With no steps the box is centred: an 800x600 area and a 200x100 box give left 300
            // and top 250.
            if (GuideHighlight is null)
            {
                Canvas.SetLeft(_infoControl, (totalSize.Width - _infoControl.ActualWidth) / 2);
                Canvas.SetTop(_infoControl, (totalSize.Height - _infoControl.ActualHeight) / 2);
                _canDrawHighlights = true;
                return;
            }

            // Fills _highlightRects by walking the whole Next chain recursively.
            AddHighlightRect(parentView, GuideHighlight);
            _canDrawHighlights = true;

            // Starts with the whole area and, for each step, keeps the largest rectangle left
            // after removing that step's target, preferring Highlight over ChildTarget.
            var largestMemberRect = new BritezaRect(0, 0, (float)totalSize.Width, (float)totalSize.Height);

            var gh = GuideHighlight;
            while (gh is not null)
            {
                largestMemberRect = GuidedWalkthroughOverlayHelper.GetLargestRectAfterSubtraction(largestMemberRect,
                    GetRect(this, parentView, (object?)gh.Highlight ?? gh.ChildTarget).ToBritezaRect());
                gh = gh.Next;
            }

            // For placing the box, the first step's ChildTarget wins over its Highlight when both
            // are set.
            object? highlightOrChildTarget = GuideHighlight.Highlight;
            if (GuideHighlight.ChildTarget is not null)
            {
                highlightOrChildTarget = GuideHighlight.ChildTarget;
            }

            var dataTemplateRect = GetRect(this, parentView, highlightOrChildTarget).ToBritezaRect();
            var pos = GuidedWalkthroughOverlayHelper.GetInfoBoxPos(largestMemberRect, dataTemplateRect,
                _infoControl.ActualWidth, _infoControl.ActualHeight);

            // The box's final bounds, used both for its canvas position and for arrow overlap and
            // anchoring.
            var infoBoxRect = new BritezaRect(pos.X, pos.Y, (float)_infoControl.ActualWidth,
                (float)_infoControl.ActualHeight);

            gh = GuideHighlight;
            // An arrow is considered only for a member that the box does not overlap and that has
            // no adornment.
            while (gh is not null)
            {
                object? member = gh.Highlight;
                if (gh.ChildTarget is not null)
                {
                    member = gh.ChildTarget;
                }

                var memberRect = GetRect(this, parentView, member).ToBritezaRect();
                if (BritezaRect.Intersect(infoBoxRect, memberRect).IsEmpty && gh.HighlightAdornment is null)
                {
                    var arrow = new ArrowInfo();
                    // The side relation is measured from Highlight's bounds when present, while
                    // both arrow ends use the member's bounds.
                    var rp = GuidedWalkthroughOverlayHelper.RelativePositionOf(
                        gh.Highlight is null ? memberRect : GetRect(this, parentView, gh.Highlight).ToBritezaRect(),
                        infoBoxRect);
                    AnchorLocation arrowAnchorInfoBox;
                    arrow.StartPoint = GuidedWalkthroughOverlayHelper.GetInfoBoxAnchorPoint(infoBoxRect, memberRect, rp,
                        out arrowAnchorInfoBox);
                    arrow.EndPoint = GuidedWalkthroughOverlayHelper.GetTargetAnchorPoint(memberRect, rp);
                    // A second arrow from the same start point is dropped, so members sharing an
                    // anchor get one arrow.
                    if (!_arrows.Any(a => a.StartPoint.Equals(arrow.StartPoint)))
                    {
                        // Arrows shorter than 30 are dropped; from (0,0) to (18,24) the length is
                        // exactly 30, so that one is kept.
                        if (!(Math.Sqrt(Math.Pow(arrow.StartPoint.X - arrow.EndPoint.X, 2) +
                                        Math.Pow(arrow.StartPoint.Y - arrow.EndPoint.Y, 2)) < 30))
                        {
                            var noLine = false;
                            var slope = GuidedWalkthroughOverlayHelper.GetLineSlope(arrow.StartPoint, arrow.EndPoint);
                            // Above or below needs a slope magnitude of at most 2, and left or
                            // right needs at least 0.5, as GetLineSlope returns it; other lines
                            // are dropped.
                            if (rp is RelativePosition.Above or RelativePosition.Below)
                            {
                                if (Math.Abs(slope) > 2)
                                {
                                    noLine = true;
                                }
                            }

                            if (rp is RelativePosition.LeftOf or RelativePosition.RightOf)
                            {
                                if (Math.Abs(slope) < .5)
                                {
                                    noLine = true;
                                }
                            }

                            if (!noLine)
                            {
                                // The control point is chosen only for accepted arrows, from the
                                // endpoints, the side relation and the box edge used as anchor.
                                arrow.ControlPoint =
                                    GuidedWalkthroughOverlayHelper.GetArrowControlPoint(arrow.StartPoint, arrow.EndPoint,
                                        rp, arrowAnchorInfoBox);
                                _arrows.Add(arrow);
                            }
                        }
                    }
                }

                gh = gh.Next;
            }

            Canvas.SetLeft(_infoControl, infoBoxRect.Left);
            Canvas.SetTop(_infoControl, infoBoxRect.Top);

            // Forces OnDraw to repaint with the new holes and arrows.
            _drawingCanvas!.Invalidate();
        }

        /// <summary>
        /// Walks the chain recursively, adding a hole for each step whose Highlight resolves to a
        /// non-empty rectangle.
        /// </summary>
        private void AddHighlightRect(global::Microsoft.UI.Xaml.DependencyObject parentView,
            GuideHighlight guideHighlight)
        {
            if (parentView is null || guideHighlight is null)
            {
                return;
            }

            if (guideHighlight.Highlight is not null || guideHighlight.ChildTarget is not null)
            {
                // Only Highlight is measured here, so a step with just a ChildTarget yields an
                // empty rectangle and adds no hole.
                var rect = GetRect(this, parentView, guideHighlight.Highlight);
                if (!rect.IsEmpty)
                {
                    _highlightRects.Add(new HighlightRect(rect, guideHighlight.CornerRadius,
                        guideHighlight.HighlightAdornment));
                }
            }

            if (guideHighlight.Next is not null)
            {
                AddHighlightRect(parentView, guideHighlight.Next);
            }
        }

        /// <summary>
        /// Places the placeholder by its view model's alignment; an alignment not listed leaves
        /// that axis where it was.
        /// </summary>
        private void MaybeUpdateDummyPosition()
        {
            if (_dummyTarget is null || DummyTargetViewModel is null)
            {
                return;
            }

            if (DummyTargetViewModel.HorizontalAlignment == BritezaHorizontalAlignment.Left)
            {
                Canvas.SetLeft(_dummyTarget, 0);
            }
            else if (DummyTargetViewModel.HorizontalAlignment == BritezaHorizontalAlignment.Right)
            {
                Canvas.SetLeft(_dummyTarget, _rootCanvas!.ActualWidth - _dummyTarget.ActualWidth / 2);
            }
            else if (DummyTargetViewModel.HorizontalAlignment == BritezaHorizontalAlignment.Center)
            {
                // Centring subtracts the 1 pixel width first: on an 800 wide canvas the left edge
                // lands at 399.5.
                Canvas.SetLeft(_dummyTarget, (_rootCanvas!.ActualWidth - _dummyTarget.ActualWidth) / 2);
            }

            if (DummyTargetViewModel.VerticalAlignment == BritezaVerticalAlignment.Top)
            {
                Canvas.SetTop(_dummyTarget, 0);
            }
            else if (DummyTargetViewModel.VerticalAlignment == BritezaVerticalAlignment.Bottom)
            {
                Canvas.SetTop(_dummyTarget, _rootCanvas!.ActualHeight - _dummyTarget.ActualHeight / 2);
            }
            else if (DummyTargetViewModel.VerticalAlignment == BritezaVerticalAlignment.Center)
            {
                Canvas.SetTop(_dummyTarget, (_rootCanvas!.ActualHeight - _dummyTarget.ActualHeight) / 2);
            }
        }

        /// <summary>
        /// Finds the element for a data context and returns its bounds in transformTo's
        /// coordinates, or Rect.Empty when nothing matches.
        /// </summary>
        private static Rect GetRect(UIElement transformTo, DependencyObject parentView, object? dataContext)
        {
            if (dataContext is null)
            {
                return Rect.Empty;
            }

            if (dataContext is not GridElementViewModel)
            {
                var element = parentView.FindChild(dataContext);
                if (element is not null)
                {
                    // A NaN Width or Height means no explicit size, so the rendered size is used
                    // instead before transforming the bounds.
                    return element.TransformToVisual(transformTo).TransformBounds(new Rect(0, 0, element.Width.IsNaN() ? element.ActualWidth : element.Width, element.Height.IsNaN() ? element.ActualHeight : element.Height));
                }
                
                return Rect.Empty;
            }
            // Grid element view models are found through each page view's grid rather than through
            // the visual tree.
            var pageViews = parentView.GetChildren<PageView>();
            if (pageViews is null)
            {
                return Rect.Empty;
            }

            GridElementView? jewel = null;
            PageView? viewHoldingJewel = null;
            // The first page view whose grid holds the element wins; page views without a grid are
            // skipped.
            foreach (var view in pageViews)
            {
                var gridView = view.GridView;
                if (gridView is null)
                {
                    continue;
                }

                jewel = gridView.GetGridElementView((GridElementViewModel)dataContext);
                if (jewel is not null)
                {
                    viewHoldingJewel = view;
                    break;
                }
            }

            if (jewel is null)
            {
                return Rect.Empty;
            }

            // Frame is taken in the page view's coordinate space, which is why the transform
            // starts from viewHoldingJewel.
            var rr = new Rect(jewel.Frame.Left, jewel.Frame.Top, jewel.Frame.Width, jewel.Frame.Height);
            return viewHoldingJewel!.TransformToVisual(transformTo).TransformBounds(rr);
        }

        /// <summary>
        /// One hole in the overlay: its bounds, corner radius, optional adornment image and the
        /// bitmap OnDraw caches from that image.
        /// </summary>
        private class HighlightRect
        {
            public HighlightRect(Rect rect, float cornerRadius = 0f, IBritezaImage? highlightAdornment = null)
            {
                Rect = rect;
                CornerRadius = cornerRadius;
                HighlightAdornment = highlightAdornment;
                CachedBitmap = null;
            }

            public Rect Rect { get; }
            public float CornerRadius { get; }
            public IBritezaImage? HighlightAdornment { get; }
            public CanvasBitmap? CachedBitmap { get; set; }
        }
    }
}
