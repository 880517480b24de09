/*
 * Grows a BritezaSize by adding padding to its width and height; the two-value overload applies
 * xPadding to both horizontal sides and yPadding to both vertical sides.
 */
using Briteza.DataStructures;

namespace Snap.Core.Common
{
  public static class BritezaSizeExtensions
  {
    public static BritezaSize Pad(this BritezaSize size, float xPadding, float yPadding)
    {
      return Pad(size, xPadding, xPadding, yPadding, yPadding);
    }
    public static BritezaSize Pad(this BritezaSize size, float leftPadding, float rightPadding, float topPadding, float bottomPadding)
    {
      return new BritezaSize(size.Width + leftPadding + rightPadding, size.Height + topPadding + bottomPadding);
    }
  }
}
