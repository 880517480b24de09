using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The drawing, rects and clipping that theme subclasses and parts share. A theme property is
	/// drawn the same in every control state (plainest form; a part that looks different per state
	/// draws so itself).
	/// </summary>
	public static class ThemeHelper
	{
		/// <summary>
		/// Fills the shape with BgColor (blended into BgGradientColor by BgGradient) and outlines it
		/// with BorderColor at BorderWidth; an empty colour or a zero width draws nothing.
		/// </summary>
		public static void DrawThemeShape(ShapeDrawer drawer, Rectangle rect, ThemeProp prop,
			ThemeProp props, ControlState state)
		{
			ThemeProp cur = prop.With(props);

			Brush fill = null;
			if (!cur.BgColor.IsEmpty)
			{
				fill = new Brush(cur.BgColor.CurVal) { Gradient = cur.BgGradient };
				fill.GradientColor = cur.BgGradientColor.IsEmpty ? cur.BgColor.CurVal : cur.BgGradientColor.CurVal;
			}

			Pen border = null;
			if (!cur.BorderColor.IsEmpty && cur.BorderWidth > 0)
				border = new Pen(cur.BorderColor.CurVal, cur.BorderWidth);

			if (cur.Shape == ShapeType.Ellipse)
			{
				if (fill != null)
					drawer.DrawEllipse(rect, fill);
				if (border != null)
					drawer.DrawEllipse(rect, border);
			}
			else
			{
				if (fill != null)
					drawer.DrawRectangle(rect, fill);
				if (border != null)
					drawer.DrawRectangle(rect, border);
			}
		}

		/// <summary>
		/// A preview shows the shape as it looks in the Normal state.
		/// </summary>
		public static void DrawThemeShapePreview(ShapeDrawer drawer, Rectangle rect, ThemeProp prop,
			ThemeProp props, ControlState state)
		{
			DrawThemeShape(drawer, rect, prop, props, ControlState.Normal);
		}

		/// <summary>
		/// Stands in for a part the theme does not have: a red outline.
		/// </summary>
		public static void DrawUnknownShape(ShapeDrawer drawer, Rectangle rect)
		{
			drawer.DrawRectangle(rect, new Pen(Color.Red, 1));
		}

		public static void DrawDefaultText(ShapeDrawer drawer, Rectangle rect, string text)
		{
			DrawText(drawer, rect, TextFormatting.Default, text);
		}

		public static void DrawText(ShapeDrawer drawer, Rectangle rect, TextFormatting format, string text)
		{
			drawer.DrawText(rect, text, format.TextColor, format.Font);
		}

		public static Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp prop, ThemeProp props)
		{
			if (rectType == ThemeRect.Client)
			{
				int border = prop.With(props).BorderWidth;
				return Rectangle.Inflate(rect, -border, -border);
			}
			return rect;
		}

		/// <summary>
		/// Clips dc to a control of clipSize: its whole rect (Background), its client rect
		/// (Foreground), each inset by clipMargin, mapped through transform. Region clips to the
		/// shape's bounding rect, as the dc keeps a rect (plainest form). None sets no clip and
		/// returns false.
		/// </summary>
		public static bool SetClientClipping(AtomDC dc, AtomMatrix transform, Size clipSize,
			int clipMargin, ThemeClipContent clipContent, ThemeProp prop, ThemeProp props)
		{
			if (clipContent == ThemeClipContent.None)
				return false;

			Rectangle rect = new Rectangle(Point.Empty, clipSize);
			if (clipContent == ThemeClipContent.Foreground)
				rect = GetRect(ThemeRect.Client, rect, prop, props);
			rect.Inflate(-clipMargin, -clipMargin);

			PointF topLeft = new PointF(rect.Left, rect.Top);
			PointF bottomRight = new PointF(rect.Right, rect.Bottom);
			if (transform != null)
			{
				transform.TransformPoint(ref topLeft);
				transform.TransformPoint(ref bottomRight);
			}
			dc.ClipRect = RectangleF.FromLTRB(Math.Min(topLeft.X, bottomRight.X), Math.Min(topLeft.Y, bottomRight.Y),
				Math.Max(topLeft.X, bottomRight.X), Math.Max(topLeft.Y, bottomRight.Y));
			return true;
		}

		/// <summary>
		/// Makes one part for each value of TPart in order, so a part's index is its value. Nulls at
		/// the end are dropped, so those indexes read the class's parts instead.
		/// </summary>
		internal static void AddParts<TPart>(List<ThemePart> partList, Func<TPart, ThemePart> createPart)
			where TPart : struct, Enum
		{
			foreach (TPart part in Enum.GetValues<TPart>())
				partList.Add(createPart(part));

			while (partList.Count > 0 && partList[partList.Count - 1] == null)
				partList.RemoveAt(partList.Count - 1);
		}
	}
}
