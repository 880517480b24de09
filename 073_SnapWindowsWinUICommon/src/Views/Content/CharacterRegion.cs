/*
 * Holds a character's rectangle as float location and size vectors, built from double coordinates
 * and convertible to a Windows.Foundation.Rect.
 */
using System.Numerics;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public struct CharacterRegion
    {
        public Vector2 Location;
        public Vector2 Size;

        /// <summary>
        /// The double arguments are narrowed to float.
        /// </summary>
        public static CharacterRegion Factory(double left, double top, double width, double height)
        {
            return new CharacterRegion
            {
                Location = new Vector2((float)left, (float)top),
                Size = new Vector2((float)width, (float)height)
            };
        }

        public Rect ToRect()
        {
            // Example: a location of (10, 5) and a size of (-4, 3) give a left of 6, a width of 4,
            // a top of 5 and a height of 3.
            float left = Location.X;
            float top = Location.Y;
            float width = Size.X;
            float height = Size.Y;

            //normalize negative extents so the rectangle always has a positive size
            if (width < 0)
            {
                left += width;
                width = -width;
            }

            if (height < 0)
            {
                top += height;
                height = -height;
            }

            return new Rect(left, top, width, height);
        }
    }
}
