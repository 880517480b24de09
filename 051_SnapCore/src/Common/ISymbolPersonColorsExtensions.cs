/*
 * Treats a person color set as valid only when it is non-null and at least one of its five colors
 * is set.
 */
using Briteza.SymbolColoring.Interfaces;

namespace Snap.Core.Common
{
  public static class ISymbolPersonColorsExtensions
  {
    public static bool IsValid(this ISymbolPersonColors instance)
    {
      if (instance == null)
      {
        return false;
      }

      return instance.SkinColor != null
        || instance.HairColor != null
        || instance.InteriorLineColor != null
        || instance.EyeColor != null
        || instance.EyeHighlightColor != null;
    }
  }
}
