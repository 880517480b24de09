/*
 * Converts border thickness between float values and four named presets, 0, 3, 6 and 12. Callers
 * can clamp a value into that range, find which preset a value matches, or get the value for a
 * preset.
 */
using System;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Common
{
    public static class BorderThicknessHelper
    {
        private static readonly float NoBorderThickness = 0f;
        private static readonly float ThinBorderThickness = 3f;
        private static readonly float MediumBorderThickness = 6f;
        private static readonly float HeavyBorderThickness = 12f;

        /// <summary>
        /// Clamps the value into 0 to 12; for example, -1 becomes 0, 15 becomes 12, and 4.5 is
        /// returned unchanged.
        /// </summary>
        public static float ClampBorderThicknessValue(float borderThickness)
        {
            if (borderThickness < NoBorderThickness)
            {
                borderThickness = NoBorderThickness;
            }

            if (borderThickness > HeavyBorderThickness)
            {
                borderThickness = HeavyBorderThickness;
            }

            return borderThickness;
        }

        /// <summary>
        /// Matches a value to a preset if it lies within 0.2 of it; for example, 2.85 matches Thin.
        /// A value such as 4.5 matches no preset, so the method returns false with the out value
        /// left at None.
        /// </summary>
        public static bool TryGetBorderThicknessType(float borderThickness, out BorderThicknessType borderThicknessType)
        {
            borderThicknessType = BorderThicknessType.None;

            if (Math.Abs(borderThickness - NoBorderThickness) < 0.2f)
            {
                borderThicknessType = BorderThicknessType.None;
                return true;
            }

            if (Math.Abs(borderThickness - ThinBorderThickness) < 0.2f)
            {
                borderThicknessType = BorderThicknessType.Thin;
                return true;
            }

            if (Math.Abs(borderThickness - MediumBorderThickness) < 0.2f)
            {
                borderThicknessType = BorderThicknessType.Medium;
                return true;
            }

            if (Math.Abs(borderThickness - HeavyBorderThickness) < 0.2f)
            {
                borderThicknessType = BorderThicknessType.Heavy;
                return true;
            }

            return false;
        }

        public static float GetBorderThickness(BorderThicknessType borderThicknessType)
        {
            switch (borderThicknessType)
            {
                // An enum value with no matching case falls into the None case and returns 0.
                default:
                case BorderThicknessType.None:
                {
                    return NoBorderThickness;
                }
                case BorderThicknessType.Thin:
                {
                    return ThinBorderThickness;
                }
                case BorderThicknessType.Medium:
                {
                    return MediumBorderThickness;
                }
                case BorderThicknessType.Heavy:
                {
                    return HeavyBorderThickness;
                }
            }
        }
    }
}
