/*
 * Converts between SymbolColor and BritezaColor. Symbol colors become fully opaque (alpha 255) and
 * a missing one becomes clear. Converting back drops alpha and yields null for a null color.
 */
using Briteza.SymbolColoring;

namespace Snap.Core.Common
{
  public static class SymbolColorExtensions
  {
    public static BritezaColor ToBritezaColor(this SymbolColor? color)
    {
      if (color.HasValue == false)
      {
        return BritezaColors.Clear;
      }

      return new BritezaColor(color.Value.Rgb, 255);
    }

    public static BritezaColor ToBritezaColor(this SymbolColor color)
    {
      return new BritezaColor(color.Rgb, 255);
    }

    public static SymbolColor? ToSymbolColor(this BritezaColor color)
    {
      if (color == null)
      {
        return null;
      }

      return new SymbolColor((byte)color.R, (byte)color.G, (byte)color.B);
    }
  }
}
