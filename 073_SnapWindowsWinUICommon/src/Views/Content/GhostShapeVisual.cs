/*
 * Draws a dashed rounded-rectangle outline with a small centered cross, all as Composition shapes
 * whose geometry is driven by expression animations bound to the visual's size. The constructor
 * builds everything once, and because the outline and line endpoints follow visual.Size, resizing
 * the visual later redraws them without further calls. SetColor restrokes the sprite shapes, and
 * Dispose releases the wrapped shape visual, after which reading Visual fails.
 */
using System;
using System.Linq;
using System.Numerics;
using Microsoft.UI.Composition;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using BritezaRect = Briteza.DataStructures.BritezaRect;
using BritezaColor = Snap.Core.Common.BritezaColor;

namespace Snap.Windows.WinUI.Common.Views.Content;

public class GhostShapeVisual : IDisposable
{
    /// <summary>
    /// Wraps a shape visual holding one rounded-rectangle geometry; Dispose sets it to null.
    /// </summary>
    GeometricShapeVisual<CompositionRoundedRectangleGeometry> _shapeVisual;

    public GhostShapeVisual(Compositor compositor, BritezaRect frame, float cornerRadius, float borderThickness, BritezaColor color)
    {
        _shapeVisual = new GeometricShapeVisual<CompositionRoundedRectangleGeometry>(compositor, (factory) => factory.CreateRoundedRectangleGeometry());

        // Create the spire shapes.
        var spireHorizontal = compositor.CreateLineGeometry();
        var spireVertical = compositor.CreateLineGeometry();
        var spriteHorizontalLine = compositor.CreateSpriteShape(spireHorizontal);
        var spriteVerticalLine = compositor.CreateSpriteShape(spireVertical);
        // Adding the lines to the same shape collection lets them share the visual's size and lets
        // SetColor find them.
        _shapeVisual.Visual.Shapes.Add(spriteHorizontalLine);
        _shapeVisual.Visual.Shapes.Add(spriteVerticalLine);

        _shapeVisual.Frame = frame;

        // Rounded corners for the ghost shape.
        _shapeVisual.Geometry.CornerRadius = new Vector2(cornerRadius);

        // Inset the geometry by the stroke so the stroke does not encroach on the corner radius.
        var s = compositor.CreateExpressionAnimation();
        // With a 100x60 visual and a stroke of 2, the geometry becomes 98x58.
        s.Expression = "Vector2(visual.Size.X - stroke, visual.Size.Y - stroke)";
        s.SetReferenceParameter("visual", _shapeVisual.Visual);
        s.SetScalarParameter("stroke", borderThickness);
        _shapeVisual.Geometry.StartAnimation(nameof(_shapeVisual.Geometry.Size), s);
        // Half the stroke shifts the shrunk geometry back to the center. For a stroke of 2, the
        // offset is (1,1), so the stroke, which is centered on the path, ends exactly at the
        // visual's edges.
        _shapeVisual.Geometry.Offset = new Vector2(borderThickness * 0.5f);
        
        // Ghost shape style config.
        _shapeVisual.Shape.StrokeThickness = borderThickness;
        _shapeVisual.Shape.StrokeStartCap = CompositionStrokeCap.Round;
        _shapeVisual.Shape.StrokeDashCap = CompositionStrokeCap.Round;
        _shapeVisual.Shape.StrokeEndCap = CompositionStrokeCap.Round;
        // Two equal entries give dashes and gaps of the same length, and the round dash caps
        // soften each dash end.
        _shapeVisual.Shape.StrokeDashArray.Add(3f);
        _shapeVisual.Shape.StrokeDashArray.Add(3f);
        _shapeVisual.Shape.StrokeBrush = compositor.CreateColorBrush(color.ToWColor());

        // Setup the vertical line for the middle point in the Y axis.
        s = compositor.CreateExpressionAnimation();
        // The line length is 35% of the shorter side, at least 1, centered on the visual's middle.
        // For a 100x200 visual, 100 * 0.35 = 35, so Start is (50, 100 - 17.5) = (50, 82.5). The
        // End animation below gives (50, 117.5), which is a vertical segment.
        s.Expression = "Vector2(visual.Size.X * .5f, (visual.Size.Y * .5f) - (Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f))";
        s.SetReferenceParameter("visual", _shapeVisual.Visual);
        s.SetScalarParameter("stroke", borderThickness);
        s.SetScalarParameter("ratio", 0.35f);
        spireHorizontal.StartAnimation(nameof(spireHorizontal.Start), s);
    
        s = compositor.CreateExpressionAnimation();
        s.Expression = "Vector2(visual.Size.X * .5f, (visual.Size.Y *.5f) + (Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f))";
        s.SetReferenceParameter("visual", _shapeVisual.Visual);
        s.SetScalarParameter("stroke", borderThickness);
        s.SetScalarParameter("ratio", 0.35f);
        spireHorizontal.StartAnimation(nameof(spireHorizontal.End), s);

        // Setup the spire line styles.
        spriteHorizontalLine.StrokeThickness = borderThickness;
        spriteHorizontalLine.StrokeBrush = compositor.CreateColorBrush(color.ToWColor());

        // Setup the horizontal line for the middle point in the X axis.
        s = compositor.CreateExpressionAnimation();
        // The same length rule runs along X. For 100x200, Start is (32.5, 100) and End is (67.5,
        // 100).
        s.Expression = "Vector2((visual.Size.X *.5f) - (Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f), visual.Size.Y * .5f)";
        s.SetReferenceParameter("visual", _shapeVisual.Visual);
        s.SetScalarParameter("stroke", borderThickness);
        s.SetScalarParameter("ratio", 0.35f);
        spireVertical.StartAnimation(nameof(spireVertical.Start), s);

        s = compositor.CreateExpressionAnimation();
        s.Expression = "Vector2((visual.Size.X *.5f) + (Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f), visual.Size.Y * .5f)";
        s.SetReferenceParameter("visual", _shapeVisual.Visual);
        s.SetScalarParameter("stroke", borderThickness);
        s.SetScalarParameter("ratio", 0.35f);
        spireVertical.StartAnimation(nameof(spireVertical.End), s);

        // Setup the spire line styles.
        spriteVerticalLine.StrokeThickness = borderThickness;
        spriteVerticalLine.StrokeBrush = compositor.CreateColorBrush(color.ToWColor());
    }

    public Visual Visual => _shapeVisual.Visual;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void SetColor(BritezaColor color)
    {
        // This covers every sprite shape in the collection, including both cross lines, and each
        // shape gets its own new brush.
        foreach (var shape in _shapeVisual.Visual.Shapes.OfType<CompositionSpriteShape>())
        {
            shape.StrokeBrush = _shapeVisual.Visual.Compositor.CreateColorBrush(color.ToWColor());
        }
    }

    /// <summary>
    /// Only managed cleanup happens here. The null-conditional call plus nulling the field make
    /// repeated Dispose calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _shapeVisual?.Dispose();
            _shapeVisual = null;
        }
    }
}
