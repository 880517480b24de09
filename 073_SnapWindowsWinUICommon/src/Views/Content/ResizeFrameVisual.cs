/*
 * Draws the resize outline around a grid element: a stroked rectangle plus four round corner
 * handles on a layer inside a root container. Expression animations tie them to the root's size,
 * so setting Frame is enough to reposition everything. It also tracks one resize gesture. A press
 * on a handle, if the owning GridView approves, records the handle and point. Moves and scroll
 * changes report the current point to the owner, and release or cancellation clears the handle and
 * notifies the owner.
 */
namespace Snap.Windows.WinUI.Common.Views.Content;

using System;
using System.Numerics;
using Snap.Windows.WinUI.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Core.Common;
using Core.ViewModels.Content;
using static Core.ViewModels.Content.GridViewModel;
using Microsoft.UI.Composition;
using Briteza.DataStructures;
using global::Windows.Foundation;

/// <summary>
///   Visual that is displayed around a grid element while it is being resized. 
/// </summary>
public class ResizeFrameVisual
{
    private readonly ICompositionFactory _composition;

    private readonly float _cornerRadius;

    private readonly GeometricShapeVisual<CompositionEllipseGeometry>[] _cornerVisuals;

    private readonly BritezaColor _frameColor;

    private readonly float _frameStroke;

    private readonly GeometricShapeVisual<CompositionRectangleGeometry> _frameVisual;

    private readonly GridView _owner;

    private readonly ContainerVisual _root;

    private readonly float _touchRadius;

    private Point _lastDragPoint;

    public ResizeFrameVisual(
        ICompositionFactory composition,
        GridView owner,
        IResizableGridItem resizableItem, 
        float resizeFrameWidth, 
        float resizeHandleDotDiameter,
        BritezaColor resizeFrameColor, 
        float resizeHandleTouchRadius)
    {
        _composition = composition;
        _owner = owner;
        ResizableItem = resizableItem;

        _frameStroke = resizeFrameWidth;
        // The constructor takes the handle's dot diameter, and the dot radius is half of it.
        _cornerRadius = resizeHandleDotDiameter * 0.5f;
        _frameColor = resizeFrameColor;
        _touchRadius = resizeHandleTouchRadius;
        _cornerVisuals = new GeometricShapeVisual<CompositionEllipseGeometry>[4];

        // Create root visual.
        _root = _composition.Compositor.CreateContainerVisual();
        // Create adornment layer.
        var adornments = _composition.Compositor.CreateLayerVisual();
        _root.Children.InsertAtTop(adornments);

        // Frame visual.

        _frameVisual = new GeometricShapeVisual<CompositionRectangleGeometry>(_composition.Compositor, factory => factory.CreateRectangleGeometry());
        _frameVisual.Shape.FillBrush = _composition.Compositor.CreateColorBrush(BritezaColors.Clear.ToWColor());
        _frameVisual.Shape.StrokeBrush = _composition.Compositor.CreateColorBrush(_frameColor.ToWColor());
        _frameVisual.Shape.StrokeThickness = _frameStroke;
        adornments.Children.InsertAtTop(_frameVisual.Visual);

        // Size frame visual to parent, minus stroke.

        var expressionAnimation = composition.Compositor.CreateExpressionAnimation();
        expressionAnimation.Expression = "root.Size";
        expressionAnimation.SetReferenceParameter("root", _root);
        _frameVisual.Visual.StartAnimation("Size", expressionAnimation);

        expressionAnimation = composition.Compositor.CreateExpressionAnimation();
        // Shrinks the geometry by one stroke width, and the offset below moves it in by half a
        // stroke. With a stroke of 2 on a 100x50 root, the geometry is 98x48 at (1,1), so the
        // centered stroke covers 0 to 100 exactly.
        expressionAnimation.Expression = "Vector2(visual.Size.X - stroke, visual.Size.Y - stroke)";
        expressionAnimation.SetReferenceParameter("visual", _frameVisual.Visual);
        expressionAnimation.SetScalarParameter("stroke", _frameStroke);
        _frameVisual.Geometry.StartAnimation("Size", expressionAnimation);

        // Fit frame visual in parent's unaltered content rect.
        _frameVisual.Geometry.Offset = new Vector2(_frameStroke * 0.5f);

        // Corner visuals.

        var d = _cornerRadius;
        var width = _cornerRadius * 2;
        for (int i = 0; i < _cornerVisuals.Length; i++)
        {
            var visual = new GeometricShapeVisual<CompositionEllipseGeometry>(_composition.Compositor, factory => factory.CreateEllipseGeometry());
            visual.Geometry.Radius = new Vector2(d);
            // Each dot is a 2r square with the ellipse centered in it, so placing the square at a
            // corner minus (r,r) centers the dot on that corner.
            visual.Geometry.Center = new Vector2(d);
            visual.Shape.FillBrush = _composition.Compositor.CreateColorBrush(_frameColor.ToWColor());
            visual.Visual.Size = new Vector2(width);
            _cornerVisuals[i] = visual;
            adornments.Children.InsertAtTop(visual.Visual);
        }
        // Offsets for the top-right, bottom-left and bottom-right dots, indexed like
        // _cornerVisuals. The top-left entry is null because its offset is constant. With r = 6
        // and a 100x50 root, the top-right dot sits at (94,-6), centered on (100,0).
        var kMaps = new[]
            {
                null,
                "Vector3(root.Size.X - r, -r, 0)",              // TR
                "Vector3(-r, root.Size.Y - r, 0)",              // BL
                "Vector3(root.Size.X - r, root.Size.Y - r, 0)"  // BR
            };

        // Position ellipse geometry offsets (TL).
        _cornerVisuals[0].Visual.Offset = new Vector3(-d, -d, 0);
        // Define corner position animations.
        for (int i = 0; i < _cornerVisuals.Length; i++)
        {
            if (kMaps[i] != null)
            {
                expressionAnimation = composition.Compositor.CreateExpressionAnimation();
                expressionAnimation.Expression = kMaps[i];
                expressionAnimation.SetReferenceParameter("root", _root);
                expressionAnimation.SetScalarParameter("r", d);
                _cornerVisuals[i].Visual.StartAnimation("Offset", expressionAnimation);
            }
        }
    }

    #region Public state

    public IResizableGridItem ResizableItem { get; }

    public Visual Visual => _root;

    /// <summary>
    /// A resize is in progress exactly while a handle other than None is recorded.
    /// </summary>
    public bool Dragging => ResizeHandle != ResizeHandle.None;

    public ResizeHandle ResizeHandle { get; set; }

    public BritezaRect Frame
    {
        get => _root.GetFrame();
        set => _root.SetFrame(value);
    }

    #endregion

    #region Private methods

    private ResizeHandle ComputeResizeHandle(Point point)
    {
        // The owner's view model decides which handle, if any, lies under the point, using the
        // current frame size and touch radius.
        return _owner.ViewModel.ComputeResizeHandle(point.ToBritezaPoint(), _root.GetFrame().Size, _touchRadius);
    }

    public void SetVisible(bool visible, int animationDurationInMs = 100)
    {
        var visibleOpacity = visible ? 1f : 0f;

        var opacityFadeInAnimation = _composition.Compositor.CreateScalarKeyFrameAnimation();
        // A single keyframe at the end animates from the current opacity to 0 or 1 linearly, 100
        // ms by default.
        opacityFadeInAnimation.InsertKeyFrame(1, visibleOpacity, _composition.Compositor.CreateLinearEasingFunction());
        opacityFadeInAnimation.Duration = TimeSpan.FromMilliseconds(animationDurationInMs);

        _root.StartAnimation("Opacity", opacityFadeInAnimation);
    }

    public void SetResizeHandlesVisible(bool visible, int animationDurationInMs = 100)
    {
        var visibleOpacity = visible ? 1f : 0f;

        var opacityFadeInAnimation = _composition.Compositor.CreateScalarKeyFrameAnimation();
        opacityFadeInAnimation.InsertKeyFrame(1, visibleOpacity, _composition.Compositor.CreateLinearEasingFunction());
        opacityFadeInAnimation.Duration = TimeSpan.FromMilliseconds(animationDurationInMs);

        // Only the four dots fade; the frame outline keeps its opacity.
        for (int i = 0; i < _cornerVisuals.Length; i++)
        {
            _cornerVisuals[i].Visual.StartAnimation("Opacity", opacityFadeInAnimation);
        }
    }

    // Takes the point in GridElementView space (see also usage of Parent.ViewModel.ComputeResizeHandle, which uses GridView space)

    public bool HitTest(Point pointInGridElementViewSpace)
    {
        // A negative inset of half the touch radius, -10 for a radius of 20, lets touches slightly
        // outside the frame still reach a corner handle.
        var outset = -0.5f * _touchRadius;
        var frame = new Rect(new Point(0, 0), _root.GetFrame().Size.ToWSize());
        if (!frame.Inset(outset, outset).Contains(pointInGridElementViewSpace))
        {
            return false;
        }

        // The handle is only computed here; it is recorded when a press begins the resize.
        return ComputeResizeHandle(pointInGridElementViewSpace) != ResizeHandle.None;
    }

    public void OnPointerPressed(Point pointInGridElementViewSpace)
    {
        var resizeHandle = ComputeResizeHandle(pointInGridElementViewSpace);
        // Did we press down on a draggable handle?
        if (resizeHandle == ResizeHandle.None)
        {
            return;
        }

        // Verify with operation owner that resize operation should go through.

        if (_owner.ShouldBeginDragResizing(this))
        {
            ResizeHandle = resizeHandle;
            _lastDragPoint = pointInGridElementViewSpace;
            // Begin frame resizing operation.
            _owner.DidBeginDragResizing(this);
        }
    }

    public void OnPointerMoved(Point pointInGridElementViewSpace)
    {
        if (!Dragging)
        {
            return;
        }

        // Get change.
        _lastDragPoint = pointInGridElementViewSpace;
        _owner.DidDragResize(this, _lastDragPoint.ToBritezaPoint());
    }

    public void OnPointerReleased(Point pointInGridElementViewSpace)
    {
        EndDragResizing(false);
    }

    public void EndDragResizing(bool cancelled)
    {
        if (Dragging)
        {
            // End tracking.
            ResizeHandle = ResizeHandle.None;
            _owner.DidEndDragResizing(this, cancelled);
        }
    }

    public void ScrollViewDidScroll()
    {
        if (!Dragging)
        {
            return;
        }

        // Sends the last point again so the owner can recompute the resize after the content has
        // scrolled beneath a pointer that has not moved.
        _owner.DidDragResize(this, _lastDragPoint.ToBritezaPoint());
    }
    #endregion

}
