using System.Drawing;
using System.Globalization;

namespace Common.NetStandard
{
    /// <summary>
    /// Colours as settings store them: "#AARRGGBB", e.g. "#FFE50000" for opaque red.
    /// </summary>
    public static class ColorConverter
    {
        /// <summary>
        /// Null when the text is not a colour in that form.
        /// </summary>
        public static Color? FromColorString(string value)
        {
            if (value == null || value.Length != 9 || value[0] != '#')
            {
                return null;
            }

            if (!uint.TryParse(value.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint argb))
            {
                return null;
            }

            return Color.FromArgb(unchecked((int)argb));
        }

        public static string ToColorString(Color color)
        {
            return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }
    }
}
