using System.Drawing;

namespace PelteMex.Core
{
	/// <summary>
	/// Small layout helpers shared by the engine and the renderers.
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// The rectangle a source of the given size takes inside a space of the given size when
		/// scaled with its aspect kept: as large as fits, placed by the justifications (None
		/// places like Left or Top). Without allowEnlarge a source smaller than the space keeps
		/// its own size. A 200x100 source in a 100x100 space gives 100x50, centred at y 25.
		/// </summary>
		public static RectangleF AspectRect(int srcWidth, int srcHeight, int dstWidth, int dstHeight, HorizontalJust horizontalJust, VerticalJust verticalJust, bool allowEnlarge)
		{
			if (srcWidth <= 0 || srcHeight <= 0)
				return new RectangleF(0, 0, dstWidth, dstHeight);

			float scale = System.Math.Min((float)dstWidth / srcWidth, (float)dstHeight / srcHeight);
			if (!allowEnlarge && scale > 1)
				scale = 1;

			float width = srcWidth * scale;
			float height = srcHeight * scale;

			float x = 0;
			if (horizontalJust == HorizontalJust.Center)
				x = (dstWidth - width) / 2;
			else if (horizontalJust == HorizontalJust.Right)
				x = dstWidth - width;

			float y = 0;
			if (verticalJust == VerticalJust.Center)
				y = (dstHeight - height) / 2;
			else if (verticalJust == VerticalJust.Bottom)
				y = dstHeight - height;

			return new RectangleF(x, y, width, height);
		}
	}
}
