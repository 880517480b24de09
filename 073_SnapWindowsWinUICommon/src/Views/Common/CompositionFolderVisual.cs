/*
 * Draws a folder shape, a rounded rectangle whose top edge steps down after a tab on the left, as
 * a composition path geometry, plus a variant that adds a second, thinner stroke along the same
 * outline. CreateFolderPathBuilder is the one source of the outline: the shape's path, the cutout
 * geometry used by the base class effects and the inner border path all come from it. The path
 * depends on frame, corner radius and border, so those setters and OnFrameChanged rebuild it,
 * skipping the rebuild while Frame is empty. The tab spans 35% of the frame width and drops by 10%
 * of its height.
 */
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;
using Vector2 = System.Numerics.Vector2;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class CompositionFolderVisual : CompositionShapeVisual
    {
        /// <summary>
        /// Starts at 0, so a constructor radius below 1 leaves it at 0 because the setter ignores
        /// smaller changes.
        /// </summary>
        private float _cornerRadius;

        #region Construction

        public CompositionFolderVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius, BritezaColor backgroundColor) :
            this(composition, frame, cornerRadius, backgroundColor, 0, BritezaColors.Clear)
        { }

        public CompositionFolderVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor) :
            base(composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor, factory => factory.CreatePathGeometry())
        { }

        #endregion

        #region Properties

        private CompositionPathGeometry PGeometry => Geometry as CompositionPathGeometry;

        #endregion

        #region CompositionShapeVisual implementations

        public override float CornerRadius
        {
            get => _cornerRadius;
            set
            {
                // Changes under one unit are dropped: going from 10 to 10.6 keeps 10 and rebuilds
                // nothing.
                if (Math.Abs(_cornerRadius - value) < 1f)
                    return;
                _cornerRadius = value;

                // The base constructor sets this before Frame, so while Frame is empty no path is
                // built and the outline waits for a frame.
                if (Frame.IsEmpty)
                    return;

                PGeometry.Path = CreateFolderPathGeometry();
            }
        }

        public override float BorderWidth
        {
            get => base.BorderWidth;
            set
            {
                // The outline is inset by half the border width only when the border color is
                // visible, so both border setters rebuild the path after storing the new stroke
                // value.
                base.BorderWidth = value;
                if (Frame.IsEmpty)
                    return;
                PGeometry.Path = CreateFolderPathGeometry();
            }
        }

        public override BritezaColor BorderColor
        {
            get => base.BorderColor;
            set
            {
                base.BorderColor = value;
                if (Frame.IsEmpty)
                    return;
                PGeometry.Path = CreateFolderPathGeometry();
            }
        }

        public override CanvasGeometry CreateCutoutGeometry(ICanvasResourceCreator resourceCreator, BritezaRect frame)
        {
            using var p = CreateFolderPathBuilder(resourceCreator, frame, BorderWidth, BorderColor);
            var geometry = CanvasGeometry.CreatePath(p);

            // With no visible border the fill outline is the cutout; otherwise the stroke's
            // outline is united with it so the cutout also covers the outer half of the border.
            if (DoubleExtensions.IsZero(BorderWidth, 1e-06) ||
                BorderColor == null || BorderColor.A == 0)
                return geometry;
            return geometry.Stroke(BorderWidth).CombineWith(geometry, System.Numerics.Matrix3x2.Identity, CanvasGeometryCombine.Union);
        }

        protected override BritezaRect CalcClientRect()
        {
            // For a 200 by 100 visual with radius 10 and a visible 2-unit border, offset is 2.93 +
            // 2 = 4.93, the top inset adds the tab height 10 to give 14.93, and the result is
            // (4.93, 14.93, 190.14, 80.14).
            var offset = CornerRadius * 0.293f;
            if (BorderColor != null && BorderColor.A != 0)
                offset += BorderWidth;
            var baseInset = offset;
            var topInset = CalcTabHeight(Frame.Height) + offset;
            var rightInset = offset;
            var width = Visual.Size.X - (baseInset * 2);
            var height = Visual.Size.Y - (topInset + rightInset);
            if (width < 0 || height < 0)
                return BritezaRect.Empty;

            return new BritezaRect(baseInset, topInset, width, height);
        }

        #endregion

        protected override void OnFrameChanged()
        {
            PGeometry.Path = CreateFolderPathGeometry();
        }

        protected CanvasPathBuilder CreateFolderPathBuilder(ICanvasResourceCreator resourceCreator, BritezaRect frame, float borderWidth, BritezaColor borderColor)
        {
            if (borderColor == null || borderColor.A == 0)
                borderWidth = 0;

            // Use half border to inflate
            var builder = new CanvasPathBuilder(resourceCreator);

            // The negative half-border inflate moves the outline inward so a stroke centered on it
            // stays inside the frame.
            var rect = frame.Inflate(-borderWidth * 0.5f);
            var left = rect.Left;
            var top = rect.Top;
            var right = left + rect.Width;
            var bottom = top + rect.Height;
            var cornerDiameter = Math.Max(CornerRadius, 0);
            // Tab measures come from the frame before the inset: a 200 by 100 frame gives a tab 70
            // wide that drops 10.
            var tabWidth = CalcTabWidth(frame.Width);
            var tabHeight = CalcTabHeight(frame.Height);
            var radian = SnapUtils.DegreesToRadians(90);

            // The figure runs clockwise on screen from the left edge: top-left arc, top edge up to
            // the tab, a curve falling by tabHeight, the lower top edge, then the right, bottom
            // and left sides with a quarter arc at each corner.
            builder.BeginFigure(left, top + cornerDiameter);
            builder.AddArc(new Vector2(left + cornerDiameter, top + cornerDiameter), cornerDiameter, cornerDiameter,
                SnapUtils.DegreesToRadians(180), radian);
            builder.AddLine(new Vector2(left + tabWidth - cornerDiameter, top));
            // With left 0, top 0, tabWidth 70, tabHeight 10 and radius 5, the curve runs from (65,
            // 0) to (80, 10) with control points (80, 0) and (70, 10).
            builder.AddCubicBezier(new Vector2(left + tabWidth + tabHeight, top), 
                new Vector2(left + tabWidth, top + tabHeight),
                new Vector2(left + tabWidth + tabHeight, top + tabHeight));
            builder.AddLine(new Vector2(right - cornerDiameter, top + tabHeight));
            builder.AddArc(new Vector2(right - cornerDiameter, top + tabHeight + cornerDiameter), cornerDiameter,
                cornerDiameter,
                SnapUtils.DegreesToRadians(270), radian);
            builder.AddLine(new Vector2(right, bottom - cornerDiameter));
            builder.AddArc(new Vector2(right - cornerDiameter, bottom - cornerDiameter), cornerDiameter, cornerDiameter,
                SnapUtils.DegreesToRadians(0), radian);
            builder.AddLine(left + cornerDiameter, bottom);
            builder.AddArc(new Vector2(left + cornerDiameter, bottom - cornerDiameter), cornerDiameter, cornerDiameter,
                radian, radian);
            builder.AddLine(left, top + cornerDiameter);
            // The last line ends at the start point, so the outline is closed even though the
            // figure is left open.
            builder.EndFigure(CanvasFigureLoop.Open);

            return builder;
        }

        private CompositionPath CreateFolderPathGeometry()
        {
            using var p = CreateFolderPathBuilder(null, Frame, BorderWidth, BorderColor);
            using var geometry = CanvasGeometry.CreatePath(p);
            return new CompositionPath(geometry);
        }

        private static float CalcTabWidth(float availableWidth)
        {
            return availableWidth * 0.35f;
        }

        private static float CalcTabHeight(float availableHeight)
        {
            return availableHeight * 0.1f;
        }
    }

    public class CompositionFolderTwoBorderVisual : CompositionFolderVisual
    {
        private readonly BritezaColor _innerBorderColor;
        private readonly CompositionPathGeometry _innerGeometry;

        public CompositionFolderTwoBorderVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius,
            BritezaColor backgroundColor, BritezaColor outerBorderColor, BritezaColor innerBorderColor, 
            float outerBorderWidth, float innerBorderFactor) :
            base(composition, frame, cornerRadius, backgroundColor, outerBorderWidth, outerBorderColor)
        {
            _innerBorderColor = innerBorderColor;
            // The inner path uses the outer BorderWidth for its inset, with the inner color
            // deciding whether that inset applies, so with both colors visible the strokes share
            // one center line. Border 4 with factor 0.5 gives an inner stroke of 2 over the middle
            // of the outer one, and being added after the base shape it draws above it.
            _innerGeometry = composition.Compositor.CreatePathGeometry();
            _innerGeometry.Path = CreateInnerFolderPathGeometry();
            var shape = composition.Compositor.CreateSpriteShape(_innerGeometry);
            shape.StrokeThickness = BorderWidth * innerBorderFactor;
            shape.StrokeBrush = composition.Compositor.CreateColorBrush(_innerBorderColor.ToWColor());
            Visual.Shapes.Add(shape);
        }

        protected override void OnFrameChanged()
        {
            // If a frame change reaches this override while the base constructor is still running,
            // _innerGeometry is not yet assigned, so the rebuild is skipped and the constructor
            // builds the path itself.
            if (_innerGeometry != null)
                _innerGeometry.Path = CreateInnerFolderPathGeometry();
            base.OnFrameChanged();
        }

        private CompositionPath CreateInnerFolderPathGeometry()
        {
            using var p = CreateFolderPathBuilder(null, Frame, BorderWidth, _innerBorderColor);
            using var geometry = CanvasGeometry.CreatePath(p);
            return new CompositionPath(geometry);
        }
    }
}
