/*
 * Checks whether an item may be zoomed by a fixed factor, and computes a zoomed rectangle centred
 * on the item that is shrunk and shifted to stay inside the bounds.
 */
using Briteza.DataStructures;

namespace Snap.Core
{
	public class AccessZoomHelper
	{
		public const float _zoomThreshold = 0.4f;
		public const float _zoomScale = 2.75f;

		/// <summary>
		/// Example: bounds 1000×1000 and item 200×200 zoom to 550×550, giving a ratio of 0.3025, so
		/// zooming is allowed; a 250×250 item gives about 0.47, so it is refused.
		/// </summary>
		public static bool CanZoom(BritezaSize boundingSize, BritezaSize itemSize)
		{
			var zoomedSize = new BritezaSize(itemSize.Width * _zoomScale, itemSize.Height * _zoomScale);
			var boundingArea = boundingSize.Width * boundingSize.Height;
			return !((zoomedSize.Width * zoomedSize.Height) / boundingArea > _zoomThreshold);
		}

		/// <summary>
		/// The scale is capped first by width, then by height, so the aspect ratio is kept.
		/// Example: bounds (0,0,800,600) and item (100,100,200,100) give 550×275, x=-75 clamped to
		/// 0 and y=12.5.
		/// </summary>
		public static BritezaRect GetSafeZoomRect(BritezaRect boundingRect, BritezaRect itemRect, out float safeScale)
		{
			safeScale = _zoomScale;
			float safeWidth = itemRect.Width * safeScale;
			float safeHeight = itemRect.Height * safeScale;
			if (safeWidth > boundingRect.Width)
			{
				safeScale = boundingRect.Width / itemRect.Width;
				safeWidth = boundingRect.Width;
				safeHeight = itemRect.Height * safeScale;
			}
			if (safeHeight > boundingRect.Height)
			{
				safeScale = boundingRect.Height / itemRect.Height;
				safeHeight = boundingRect.Height;
				safeWidth = itemRect.Width * safeScale;
			}
			float safeX = itemRect.Left - (safeWidth - itemRect.Width) / 2;
			if (safeX < 0)
			{
				safeX = 0; 
			}
			else if ((safeX + safeWidth) > boundingRect.Right)
			{
				safeX = boundingRect.Right - safeWidth;
			}
			float safeY = itemRect.Top - (safeHeight - itemRect.Height) / 2;
			if (safeY < 0)
			{
				safeY = 0;
			}
			else if ((safeY + safeHeight) > boundingRect.Bottom)
			{
				safeY = boundingRect.Bottom - safeHeight;
			}
			return new BritezaRect(safeX, safeY, safeWidth, safeHeight);
		}
	}
}
