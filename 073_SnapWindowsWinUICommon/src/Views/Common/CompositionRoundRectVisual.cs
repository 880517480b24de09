/*
 * Draws a rounded rectangle with an optional border as a composition rounded-rectangle geometry,
 * plus a variant with a second stroke along the same outline. Expression animations tie the
 * geometry's size and offset to the visual's size and the stroke thickness, so resizing or
 * changing the border needs no rebuild. The corner radius lives in the geometry itself, and the
 * cutout and client rect are computed from it on demand.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Hosting;
using System.Numerics;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class CompositionRoundRectVisual : CompositionShapeVisual
    {
        #region Construction

        public CompositionRoundRectVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius, BritezaColor backgroundColor) :
            this(composition, frame, cornerRadius, backgroundColor, 0, BritezaColors.Clear)
        { }

        public CompositionRoundRectVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor) :
            base(composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor, factory => factory.CreateRoundedRectangleGeometry())
        {
            // Size is the visual size minus one stroke thickness and Offset is half a thickness,
            // so the stroke, centered on the edge, fills the visual exactly: a 100 by 50 visual
            // with a 4-unit stroke gets a 96 by 46 geometry at (2, 2).
            var exp = composition.Compositor.CreateExpressionAnimation();
            exp.Expression =
                "Vector2(visual.Size.X - shape.StrokeThickness, visual.Size.Y - shape.StrokeThickness)";
            exp.SetReferenceParameter("visual", Visual);
            exp.SetReferenceParameter("shape", Shape);
            RRGeometry.StartAnimation(nameof(CompositionRoundedRectangleGeometry.Size), exp);

            exp = composition.Compositor.CreateExpressionAnimation();
            exp.Expression =
                "Vector2(shape.StrokeThickness * .5f, shape.StrokeThickness * .5f)";
            exp.SetReferenceParameter("shape", Shape);
            RRGeometry.StartAnimation(nameof(CompositionRoundedRectangleGeometry.Offset), exp);
        }

        #endregion

        #region Properties

        private CompositionRoundedRectangleGeometry RRGeometry => Geometry as CompositionRoundedRectangleGeometry;

        #endregion

        #region CompositionShapeVisual implementations

        public override float CornerRadius
        {
            // Only the X component is reported; the setter always writes equal X and Y.
            get => RRGeometry.CornerRadius.X;
            set => RRGeometry.CornerRadius = new Vector2(value, value);
        }

        public override CanvasGeometry CreateCutoutGeometry(ICanvasResourceCreator resourceCreator, BritezaRect frame)
        {
            // The cutout ignores the border and uses the given frame as is.
            return CanvasGeometry.CreateRoundedRectangle(resourceCreator, frame.ToWRect(), CornerRadius, CornerRadius);
        }

        protected override BritezaRect CalcClientRect()
        {
            // Radius 10 with a visible 2-unit border gives an offset of 4.93, so a 100 by 50
            // visual yields (4.93, 4.93, 90.14, 40.14); a visual smaller than twice the offset
            // yields Empty.
            var offset = CornerRadius * 0.293f;
            if (BorderColor != null && BorderColor.A != 0)
                offset += BorderWidth;
            var diameter = offset * 2;
            var width = Visual.Size.X - diameter;
            var height = Visual.Size.Y - diameter;
            if (width < 0 || height < 0)
                return BritezaRect.Empty;

            return new BritezaRect(offset, offset, width, height);
        }

        #endregion
    }

    public class CompositionRoundRectTwoBorderVisual : CompositionRoundRectVisual
    {
        private readonly CompositionRoundedRectangleGeometry _innerGeometry;

        public CompositionRoundRectTwoBorderVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius, 
            BritezaColor backgroundColor, BritezaColor outerBorderColor, BritezaColor innerBorderColor, float outerBorderWidth, 
            float innerBorderFactor) :
            base(composition, frame, cornerRadius, backgroundColor, outerBorderWidth, outerBorderColor)
        {
            // The inner shape is added after the base shape, so it draws above it; its stroke is
            // the outer width times innerBorderFactor.
            _innerGeometry = composition.Compositor.CreateRoundedRectangleGeometry();
            var shape = composition.Compositor.CreateSpriteShape(_innerGeometry);
            shape.StrokeThickness = BorderWidth * innerBorderFactor;
            shape.StrokeBrush = composition.Compositor.CreateColorBrush(innerBorderColor.ToWColor());
            Visual.Shapes.Add(shape);

            var exp = composition.Compositor.CreateExpressionAnimation(); 
            exp.Expression =
                "Vector2(visual.Size.X - shape.StrokeThickness, visual.Size.Y - shape.StrokeThickness)";
            exp.SetReferenceParameter("visual", Visual);
            // The size expression reads the outer Shape's thickness, so the inner geometry matches
            // the outer one in size, while its offset below is fixed from the border width at
            // construction.
            exp.SetReferenceParameter("shape", Shape);
            _innerGeometry.StartAnimation(nameof(CompositionRoundedRectangleGeometry.Size), exp);

            _innerGeometry.CornerRadius = new Vector2(cornerRadius, cornerRadius);
            _innerGeometry.Offset = new Vector2(BorderWidth * .5f, BorderWidth * .5f);
        }

        public override float CornerRadius
        {
            get => base.CornerRadius;
            set
            {
                base.CornerRadius = value;
                // The base constructor sets CornerRadius before this constructor assigns
                // _innerGeometry, so the first call finds it null and the constructor sets the
                // inner radius itself.
                if (_innerGeometry != null)
                    _innerGeometry.CornerRadius = new Vector2(value, value);
            }
        }
    }
}
