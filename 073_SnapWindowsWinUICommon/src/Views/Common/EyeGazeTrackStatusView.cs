/*
 * Draws a status view on the composition layer: a dark rounded track box, mirrored horizontally,
 * that holds two eye shapes and a vertical depth gauge with a triangular indicator. When the size
 * changes or TrackBox is set, UpdateVisualFrames runs: it fits the box's front face into the
 * element, then sizes the eyes and the gauge from the result. SetEyePosition works out the view
 * size at the eyes' depth, then moves or hides each eye and the depth indicator, with an optional
 * 0.2-second offset animation. InitVisuals runs in the constructor and must come first, because
 * the other methods read the visual fields it assigns.
 */
using System;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core.Services;
using Briteza.DataStructures;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
  public sealed class EyeGazeTrackStatusView : FrameworkElement
  {
    /// <summary>
    /// Seconds, passed to TimeSpan.FromSeconds for every offset animation.
    /// </summary>
    private const double AnimationDuration = 0.2;
    private ContainerVisual _containerVisual;
    private Visual _eyeDepthIndicatorVisual;
    private Visual _eyeDepthVisual;
    private ShapeVisual _leftEyeVisual;
    private ShapeVisual _rightEyeVisual;
    private ShapeVisual _trackBoxVisual;
    /// <summary>
    /// The default box is a unit cube: front face at Z 0, back face at Z 1, upper Y 1, lower Y 0.
    /// Both faces are 1 wide and 1 high, so depth does not change the view size.
    /// </summary>
    private EyeGazeTrackBox _trackBox = new EyeGazeTrackBox(new EyeGaze3dPoint(0, 1, 0), new EyeGaze3dPoint(1, 1, 0), new EyeGaze3dPoint(0, 0, 0), new EyeGaze3dPoint(1, 0, 0), new EyeGaze3dPoint(0, 1, 1), new EyeGaze3dPoint(1, 1, 1), new EyeGaze3dPoint(0, 0, 1), new EyeGaze3dPoint(1, 0, 1));

    public EyeGazeTrackStatusView()
    {
      InitVisuals();
      SizeChanged += OnSizeChanged;
    }

    public EyeGazeTrackBox TrackBox
    {
      get { return _trackBox; }
      // Only the frames are recomputed here; the eyes keep their old offsets until the next
      // SetEyePosition call.
      set
      {
        _trackBox = value;
        UpdateVisualFrames();
      }
    }

    public void SetEyePosition(EyePosition eyePosition, bool animated)
    {
      // Before layout gives the element a size, the call returns and leaves every visual as it
      // was.
      if (ActualWidth <= 0 || ActualHeight <= 0) return;
      // With no valid eye the depth stays 0, so the indicator target is the top of the gauge,
      // although the indicator is then hidden.
      float eyeDepth = 0;
      if (eyePosition.LeftEyeValid && eyePosition.RightEyeValid)
        eyeDepth = (eyePosition.LeftEyePosition.Z + eyePosition.RightEyePosition.Z) / 2;
      else if (eyePosition.LeftEyeValid)
        eyeDepth = eyePosition.LeftEyePosition.Z;
      else if (eyePosition.RightEyeValid)
        eyeDepth = eyePosition.RightEyePosition.Z;

      float trackBoxWidth = TrackBox.FrontUpperRight.X - TrackBox.FrontUpperLeft.X;
      float trackBoxWidthFar = TrackBox.BackUpperRight.X - TrackBox.BackUpperLeft.X;
      // Interpolates linearly from the front width at depth 0 to the back width at depth 1. For
      // example, a front width of 1, a back width of 2 and a depth of 0.5 give 1.5.
      float trackBoxViewWidth = trackBoxWidth + eyeDepth * (trackBoxWidthFar - trackBoxWidth);

      float trackBoxHeight = TrackBox.FrontUpperRight.Y - TrackBox.FrontLowerRight.Y;
      float trackBoxHeightFar = TrackBox.BackUpperRight.Y - TrackBox.BackLowerRight.Y;
      float trackBoxViewHeight = trackBoxHeight + eyeDepth * (trackBoxHeightFar - trackBoxHeight);

      // Multiplied by the box size below, this reduces to X times the box visual's width and Y times
      // its height. For example, X 0.25 in a 400-wide box gives 100.
      var scaleFactor = new Point(_trackBoxVisual.Size.X / trackBoxViewWidth, _trackBoxVisual.Size.Y / trackBoxViewHeight);

      // These offsets are in the track box visual's own space. Its X scale of -1 mirrors them, so
      // a larger X appears further left on screen.
      var leftEyeDisplayPosition = new Point(eyePosition.LeftEyePosition.X * trackBoxViewWidth * scaleFactor.X, eyePosition.LeftEyePosition.Y * trackBoxViewHeight * scaleFactor.Y);
      SetEyePosition(_leftEyeVisual, eyePosition.LeftEyeValid, leftEyeDisplayPosition, eyePosition.LeftEyeEnabled, animated);

      var rightEyeDisplayPosition = new Point(eyePosition.RightEyePosition.X * trackBoxViewWidth * scaleFactor.X, eyePosition.RightEyePosition.Y * trackBoxViewHeight * scaleFactor.Y);
      SetEyePosition(_rightEyeVisual, eyePosition.RightEyeValid, rightEyeDisplayPosition, eyePosition.RightEyeEnabled, animated);

      // X keeps the centring offset set by UpdateVisualFrames. Y is the depth times the gauge
      // height: depth 0.5 on a 300-high gauge gives 150, the green middle of the gradient.
      var eyeDepthIndicatorPosition = new Point(_eyeDepthIndicatorVisual.Offset.X, _eyeDepthVisual.Size.Y * eyeDepth);
      SetEyeDepthPosition(_eyeDepthIndicatorVisual, eyePosition.LeftEyeValid, eyePosition.RightEyeValid, eyeDepthIndicatorPosition, animated);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateVisualFrames();
    }

    private void InitVisuals()
    {
      // All other visuals hang from this container, and its compositor creates them.
      _containerVisual = this.AttachVisual();

      var compositor = _containerVisual.Compositor;

      _trackBoxVisual = CreateTrackBoxVisual(compositor);

      var eyeColor = Color.FromArgb(255, 242, 242, 242);
      var eyeLidColor = Color.FromArgb(255, 33, 33, 33);

      _leftEyeVisual = CreateEyeVisual(compositor, eyeColor, eyeLidColor);
      // The eyes and the gauge are children of the track box, so they share its offset, clip and
      // mirroring. Inserted last, the gauge is drawn on top of the eyes.
      _trackBoxVisual.Children.InsertAtTop(_leftEyeVisual);

      _rightEyeVisual = CreateEyeVisual(compositor, eyeColor, eyeLidColor);
      _trackBoxVisual.Children.InsertAtTop(_rightEyeVisual);

      var eyeDepthVisuals = CreateEyeDepthVisual(compositor, eyeColor);
      _eyeDepthVisual = eyeDepthVisuals.Item1;
      _eyeDepthIndicatorVisual = eyeDepthVisuals.Item2;
      _trackBoxVisual.Children.InsertAtTop(_eyeDepthVisual);

      _containerVisual.Children.InsertAtTop(_trackBoxVisual);
      // ActualWidth and ActualHeight may still be 0 at construction; the SizeChanged handler
      // re-runs this once layout gives the element a size.
      UpdateVisualFrames();
    }

    private void UpdateVisualFrames()
    {
      // The aspect ratio comes from the front face. The default 1x1 face in a 400x300 element fits
      // to 300x300, centred at X 50, Y 0.
      var trackBoxSize = AspectFit(new Size(TrackBox.FrontUpperRight.X - TrackBox.FrontUpperLeft.X, TrackBox.FrontUpperRight.Y - TrackBox.FrontLowerRight.Y), new Size(ActualWidth, ActualHeight));
      var trackBoxOffsetX = ((float)ActualWidth - (float)trackBoxSize.Width) / 2;
      var trackBoxOffsetY = ((float)ActualHeight - (float)trackBoxSize.Height) / 2;
      _trackBoxVisual.SetFrame(new BritezaRect(trackBoxOffsetX, trackBoxOffsetY, (float)trackBoxSize.Width, (float)trackBoxSize.Height));

      // The eye diameter is 7.5% of the box diagonal, because the eye visual is 1x1. A 300x300 box
      // has a diagonal of about 424.3, giving eyes about 31.8 wide.
      var scaleFactor = (float)Math.Sqrt(Math.Pow(trackBoxSize.Width, 2) + Math.Pow(trackBoxSize.Height, 2)) * 0.075f;
      _leftEyeVisual.Scale = new Vector3(scaleFactor, scaleFactor, 1);
      _rightEyeVisual.Scale = new Vector3(scaleFactor, scaleFactor, 1);

      // The gauge is 5% of the box width and the box's full height, placed at the box origin.
      var eyeDepthWidth = (float)trackBoxSize.Width * 0.05f;
      _eyeDepthVisual.SetFrame(new BritezaRect(0, 0, eyeDepthWidth, (float)trackBoxSize.Height));
      // The indicator is 70% of the gauge width and 6.5% of its height. Its 0.5 anchor makes an X
      // offset of half the gauge width centre it. Y is kept, so a resize does not move it in
      // depth.
      _eyeDepthIndicatorVisual.Scale = new Vector3(0.70f * eyeDepthWidth, 0.065f * (float)trackBoxSize.Height, 1);
      _eyeDepthIndicatorVisual.Offset = new Vector3(eyeDepthWidth / 2, _eyeDepthIndicatorVisual.Offset.Y, _eyeDepthIndicatorVisual.Offset.Z);
    }

    private static void SetEyePosition(ShapeVisual eyeVisual, bool eyeValid, Point eyePosition, bool eyeEnabled, bool animated)
    {
      // True when a hidden eye becomes valid. Such an eye jumps straight to its place instead of
      // sliding from a stale offset.
      var animate = !eyeVisual.IsVisible & eyeValid;
      var shouldAnimate = animated && !animate;
      if (eyeValid)
      {
        if (shouldAnimate)
        {
          var visualAnimation = eyeVisual.Compositor.CreateVector3KeyFrameAnimation();
          visualAnimation.InsertKeyFrame(1, new Vector3((float)eyePosition.X, (float)eyePosition.Y, 0));
          visualAnimation.Duration = TimeSpan.FromSeconds(AnimationDuration);
          eyeVisual.StartAnimation("Offset", visualAnimation);
        }
        else
        {
          eyeVisual.Offset = new Vector3((float)eyePosition.X, (float)eyePosition.Y, 0);
        }

        // The first child is the lid arc added in CreateEyeVisual. A disabled eye shows the lid
        // and is drawn at half opacity.
        var closedEyeVisual = eyeVisual.Children.FirstOrDefault() as ShapeVisual;
        closedEyeVisual.IsVisible = !eyeEnabled;
        eyeVisual.Opacity = eyeEnabled ? 1 : 0.5f;
        eyeVisual.IsVisible = true;
      }
      else
        eyeVisual.IsVisible = false;
    }

    /// <summary>
    /// Follows the same jump-or-animate rule as the eyes, but the indicator shows when either eye
    /// is valid. Its offset is updated even while it is hidden.
    /// </summary>
    private static void SetEyeDepthPosition(Visual indicatorVisual, bool leftEyeValid, bool rightEyeValid, Point position, bool animated)
    {
      var eyeValid = leftEyeValid | rightEyeValid;
      var animate = !indicatorVisual.IsVisible & eyeValid;
      var shouldAnimate = animated && !animate;
      if (shouldAnimate)
      {
        var visualAnimation = indicatorVisual.Compositor.CreateVector3KeyFrameAnimation();
        visualAnimation.InsertKeyFrame(1, new Vector3((float)position.X, (float)position.Y, 0));
        visualAnimation.Duration = TimeSpan.FromSeconds(AnimationDuration);
        indicatorVisual.StartAnimation("Offset", visualAnimation);
      }
      else
      {
        indicatorVisual.Offset = new Vector3((float)position.X, (float)position.Y, 0);
      }

      // Visibility is set after the offset, so a newly shown indicator appears already at its
      // target.
      indicatorVisual.IsVisible = eyeValid;
    }

    private static ShapeVisual CreateTrackBoxVisual(Compositor compositor)
    {
      var shapeVisual = compositor.CreateShapeVisual();

      var geometricClip = compositor.CreateRoundedRectangleGeometry();
      geometricClip.CornerRadius = new Vector2(10, 10);

      // Binds the rounded rectangle's size to the visual's size, so the fill and the clip follow
      // every SetFrame without manual updates.
      var clipExpression = compositor.CreateExpressionAnimation();
      clipExpression.Expression = "Vector2(visual.Size.X, visual.Size.Y)";
      clipExpression.SetReferenceParameter("visual", shapeVisual);
      geometricClip.StartAnimation("Size", clipExpression);

      var spriteShape = compositor.CreateSpriteShape(geometricClip);
      spriteShape.FillBrush = compositor.CreateColorBrush(Color.FromArgb(255, 33, 33, 33));
      shapeVisual.Shapes.Add(spriteShape);

      shapeVisual.Clip = compositor.CreateGeometricClip(geometricClip);

      // Mirror track box for user point of view
      shapeVisual.Scale = new Vector3(-1, 1, 1);

      return shapeVisual;
    }

    private static ShapeVisual CreateEyeVisual(Compositor compositor, Color eyeColor, Color eyeLidColor)
    {
      var shapeVisual = compositor.CreateShapeVisual();
      // A 1x1 unit visual that UpdateVisualFrames scales. With the 0.5 anchor, Offset is the eye's
      // centre.
      shapeVisual.SetFrame(new BritezaRect(0, 0, 1, 1));
      shapeVisual.AnchorPoint = new Vector2(0.5f, 0.5f);
      shapeVisual.CenterPoint = new Vector3(0, 0, 0);

      var spriteGeometry = compositor.CreateEllipseGeometry();
      spriteGeometry.Center = new Vector2(0.5f, 0.5f);
      spriteGeometry.Radius = new Vector2(0.5f, 0.5f);

      var spriteShape = compositor.CreateSpriteShape(spriteGeometry);
      spriteShape.FillBrush = compositor.CreateColorBrush(eyeColor);
      shapeVisual.Shapes.Add(spriteShape);

      // Stays hidden until the first valid position arrives.
      shapeVisual.IsVisible = false;

      var eyeLidVisual = compositor.CreateShapeVisual();
      eyeLidVisual.SetFrame(new BritezaRect(0, 0, 1, 1));

      // The lid is an open elliptical arc of π radians around the centre, with radii 0.5 and 0.1.
      // It has only a stroke, since the fill is transparent.
      var eyeClosedPathBuilder = new CanvasPathBuilder(null);
      eyeClosedPathBuilder.BeginFigure(1, .5f);
      eyeClosedPathBuilder.AddArc(new Vector2(0.5f, 0.5f), 0.5f, 0.1f, 0, (float)Math.PI);
      eyeClosedPathBuilder.EndFigure(CanvasFigureLoop.Open);
      var eyeClosedPath = CanvasGeometry.CreatePath(eyeClosedPathBuilder);
      CompositionGeometry eyeClosedGeometry = compositor.CreatePathGeometry(new CompositionPath(eyeClosedPath));

      var eyeLidShape = compositor.CreateSpriteShape(eyeClosedGeometry);
      eyeLidShape.FillBrush = compositor.CreateColorBrush(Microsoft.UI.Colors.Transparent);
      eyeLidShape.StrokeBrush = compositor.CreateColorBrush(eyeLidColor);
      eyeLidShape.StrokeThickness = 0.1f;
      eyeLidVisual.Shapes.Add(eyeLidShape);

      shapeVisual.Children.InsertAtTop(eyeLidVisual);

      return shapeVisual;
    }

    /// <summary>
    /// Returns the gauge and its indicator. The indicator is the gauge's child, so its Offset is
    /// measured from the gauge's top-left corner.
    /// </summary>
    private static Tuple<Visual, ShapeVisual> CreateEyeDepthVisual(Compositor compositor, Color indicatorColor)
    {
      var depthVisual = compositor.CreateSpriteVisual();
      var color0 = Color.FromArgb(255, 230, 0, 0);
      var color1 = Color.FromArgb(255, 230, 204, 0);
      var color2 = Color.FromArgb(255, 0, 204, 0);
      // A vertical gradient: red at both ends, yellow at the quarters and green in the middle.
      var gradient = compositor.CreateLinearGradientBrush();
      gradient.StartPoint = new Vector2(0, 0);
      gradient.EndPoint = new Vector2(0, 1);
      gradient.ColorStops.Add(compositor.CreateColorGradientStop(0, color0));
      gradient.ColorStops.Add(compositor.CreateColorGradientStop(0.25f, color1));
      gradient.ColorStops.Add(compositor.CreateColorGradientStop(0.5f, color2));
      gradient.ColorStops.Add(compositor.CreateColorGradientStop(0.75f, color1));
      gradient.ColorStops.Add(compositor.CreateColorGradientStop(1, color0));
      depthVisual.Brush = gradient;

      var indicatorShapeVisual = compositor.CreateShapeVisual();
      indicatorShapeVisual.SetFrame(new BritezaRect(0, 0, 1, 1));
      indicatorShapeVisual.AnchorPoint = new Vector2(0.5f, 0.5f);
      indicatorShapeVisual.CenterPoint = new Vector3(0, 0, 0);
      indicatorShapeVisual.IsVisible = false;

      // A right-pointing triangle through (0,0), (1,0.5) and (0,1) in unit space.
      var indicatorDepthPathBuilder = new CanvasPathBuilder(null);
      indicatorDepthPathBuilder.BeginFigure(0, 0);
      indicatorDepthPathBuilder.AddLine(1, 0.5f);
      indicatorDepthPathBuilder.AddLine(0, 1);
      indicatorDepthPathBuilder.EndFigure(CanvasFigureLoop.Closed);
      var indicatorDepthPath = CanvasGeometry.CreatePath(indicatorDepthPathBuilder);
      CompositionGeometry indicatorDepthGeometry = compositor.CreatePathGeometry(new CompositionPath(indicatorDepthPath));

      var indicatorDepthShape = compositor.CreateSpriteShape(indicatorDepthGeometry);
      indicatorDepthShape.FillBrush = compositor.CreateColorBrush(indicatorColor);
      indicatorDepthShape.StrokeBrush = compositor.CreateColorBrush(Color.FromArgb(255, 33, 33, 33));
      indicatorDepthShape.StrokeThickness = 0.04f;
      indicatorDepthShape.StrokeStartCap = CompositionStrokeCap.Round;
      indicatorDepthShape.StrokeEndCap = CompositionStrokeCap.Round;
      indicatorDepthShape.StrokeLineJoin = CompositionStrokeLineJoin.Round;
      indicatorShapeVisual.Shapes.Add(indicatorDepthShape);

      depthVisual.Children.InsertAtTop(indicatorShapeVisual);
      return new Tuple<Visual, ShapeVisual>(depthVisual, indicatorShapeVisual);
    }

    /// <summary>
    /// Returns the largest size with the aspectRatio proportions that fits inside boundingSize. For
    /// a ratio of 1x1 in 400x300, mW is 4 and mH is 3, so the width becomes 300 and the result is
    /// 300x300. Equal factors return boundingSize unchanged.
    /// </summary>
    private static Size AspectFit(Size aspectRatio, Size boundingSize)
    {
      var mW = (float)(boundingSize.Width / aspectRatio.Width);
      var mH = (float)(boundingSize.Height / aspectRatio.Height);

      var newSize = boundingSize;
      if (mH < mW)
        newSize.Width = boundingSize.Height / aspectRatio.Height * aspectRatio.Width;
      else if (mW < mH)
        newSize.Height = boundingSize.Width / aspectRatio.Width * aspectRatio.Height;
      return newSize;
    }
  }
}
