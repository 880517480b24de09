using System;

namespace Snap.Core.Common
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Whether the value lies within <paramref name="tolerance"/> of zero; without a tolerance,
        /// within a few units of double precision.
        /// </summary>
        public static bool IsZero(this double value, double tolerance = 10.0 * 2.220446049250313E-16)
        {
            return Math.Abs(value) <= tolerance;
        }

        public static bool IsZero(this float value, double tolerance = 10.0 * 2.220446049250313E-16)
        {
            return IsZero((double)value, tolerance);
        }

        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }
    }
}
