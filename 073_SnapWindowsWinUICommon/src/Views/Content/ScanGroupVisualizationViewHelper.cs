/*
 * Static helpers that draw scan-group visuals into a composition ShapeVisual and remove them
 * again. RenderBackground adds one filled rectangle covering the given bounds. RenderLines adds
 * one stroked line shape for each outline line. ClearScanGroupVisual empties a visual, detaches it
 * from the root container and disposes it.
 */
using System.Collections.Generic;
using System.Numerics;
using Microsoft.UI.Composition;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;
using UiColor = Windows.UI.Color;

namespace Snap.Windows.WinUI.Common.Views.Content;

public static class ScanGroupVisualizationViewHelper
{
	public static void RenderBackground(ShapeVisual ownerVisual, Compositor compositor, BritezaRect bounds, BritezaColor color)
	{
		CompositionRectangleGeometry rectangleGeometry = compositor.CreateRectangleGeometry();
		rectangleGeometry.Size = new Vector2(bounds.Width, bounds.Height);
		// Size holds the width and height and Offset holds the top-left corner. For example,
		// bounds at (10, 20) sized 100×50 become Size (100, 50) and Offset (10, 20).
		rectangleGeometry.Offset = new Vector2(bounds.Left, bounds.Top);
		CompositionSpriteShape spriteShape = compositor.CreateSpriteShape(rectangleGeometry);
		// Alpha is fixed at 150 of 255, so the fill is partly see-through and the color's own
		// alpha is not used.
		spriteShape.FillBrush = compositor.CreateColorBrush(UiColor.FromArgb(150, (byte)color.R, (byte)color.G, (byte)color.B));
		ownerVisual.Shapes.Add(spriteShape);
	}

	public static void RenderLines(ShapeVisual ownerVisual, Compositor compositor, List<ScanGroupOutlineLine> lines, int lineWidth)
	{
		// Each line gets its own geometry, brush and sprite shape; an empty list adds nothing.
		foreach (ScanGroupOutlineLine line in lines)
		{
			CompositionLineGeometry lineGeometry = compositor.CreateLineGeometry();
			lineGeometry.Start = new Vector2(line.X1, line.Y1);
			lineGeometry.End = new Vector2(line.X2, line.Y2);
			CompositionSpriteShape spriteShape = compositor.CreateSpriteShape(lineGeometry);
			spriteShape.StrokeBrush = compositor.CreateColorBrush(line.Color.ToWColor());
			// Mitered joins with round end caps, and the integer lineWidth becomes the stroke
			// thickness.
			spriteShape.StrokeLineJoin = CompositionStrokeLineJoin.Miter;
			spriteShape.StrokeStartCap = CompositionStrokeCap.Round;
			spriteShape.StrokeEndCap = CompositionStrokeCap.Round;
			spriteShape.StrokeThickness = lineWidth;
			ownerVisual.Shapes.Add(spriteShape);
		}
	}

	public static void ClearScanGroupVisual(ref ShapeVisual scanGroupVisual, ContainerVisual rootVisual)
	{
		scanGroupVisual?.Shapes?.Clear();
		// Removal is tried only when the visual has a parent, and rootVisual is taken to be that
		// parent.
		if (scanGroupVisual?.Parent != null)
		{
			rootVisual.Children.Remove(scanGroupVisual);
		}
		scanGroupVisual?.Dispose();
		// The parameter is passed by ref, so the caller's variable becomes null; a visual that is
		// already null goes through every step without effect.
		scanGroupVisual = null;
	}
}
