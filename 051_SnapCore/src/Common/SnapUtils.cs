using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;

namespace Snap.Core.Common
{
    /// <summary>
    /// Small helpers shared by the model, the view models and the views.
    /// </summary>
    public static class SnapUtils
    {
        /// <summary>
        /// Two nulls are equal, a null and a non-null are not; otherwise <paramref name="equals"/>
        /// decides (so it never sees a null).
        /// </summary>
        public static bool SafeEqualityCheck<T>(this T left, T right, Func<T, T, bool> equals)
        {
            if (left is null)
                return right is null;
            if (right is null)
                return false;
            return equals(left, right);
        }

        /// <summary>
        /// The member access a property selector such as x =&gt; x.Name stands for. A selector typed to
        /// object wraps value-type members in a Convert, which is looked through. Returns null when the
        /// body is not a member access.
        /// </summary>
        public static MemberExpression FindMemberExpression(Expression expression)
        {
            while (expression is UnaryExpression unary &&
                   (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                expression = unary.Operand;
            }

            return expression as MemberExpression;
        }

        /// <summary>
        /// Every value of the enum, in declaration order.
        /// </summary>
        public static List<T> GetEnumAsList<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>
        /// Milliseconds shown as seconds with one decimal, e.g. 1500 gives "1.5s".
        /// </summary>
        public static string GetTimeString(int timeMs)
        {
            return $"{timeMs / 1000f:F1}s";
        }

        public static float DegreesToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180.0);
        }

        public static float RadiansToDegrees(float radians)
        {
            return (float)(radians * 180.0 / Math.PI);
        }

        /// <summary>
        /// White on a dark colour, black on a light one (the luma rule used for button labels).
        /// </summary>
        public static BritezaColor ComputeContrastingLuma(this BritezaColor color)
        {
            return color.Luma() < 92 ? BritezaColors.White : BritezaColors.Black;
        }

        /// <summary>
        /// Keeps the colour's hue, saturation and alpha, and moves its lightness (0-1) at least
        /// <paramref name="minLightnessDifference"/> away from the background's: up on a dark
        /// background, down on a light one. A colour that already differs enough is returned as is.
        /// </summary>
        public static BritezaColor ComputeContrastingBrightness(BritezaColor color, BritezaColor background, double minLightnessDifference)
        {
            color.ToHSL(out var h, out var s, out var l);
            background.ToHSL(out _, out _, out var backgroundLightness);

            if (Math.Abs(l - backgroundLightness) >= minLightnessDifference)
                return color;

            var lightness = backgroundLightness < 0.5f
                ? backgroundLightness + minLightnessDifference
                : backgroundLightness - minLightnessDifference;
            lightness = Math.Max(0.0, Math.Min(1.0, lightness));

            return BritezaColor.FromHSL(h, s, (float)lightness, color.A);
        }

        /// <summary>
        /// Whether the file name (or a bare extension such as ".png") ends in one of the extensions,
        /// ignoring case.
        /// </summary>
        public static bool CheckExtension(string fileName, string[] extensions)
        {
            if (string.IsNullOrEmpty(fileName) || extensions == null)
                return false;

            var extension = Path.GetExtension(fileName);
            return extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A single plain address (no display name), as the mail address parser reads it.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                var address = new MailAddress(email);
                return string.Equals(address.Address, email.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
