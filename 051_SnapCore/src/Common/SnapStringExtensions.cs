using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Snap.Core.Common
{
    public static class SnapStringExtensions
    {
        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes as lowercase hex, so a given text always maps to
        /// the same file name.
        /// </summary>
        public static string GetMD5HashString(this string text)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            var builder = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// The text with its first letter in upper case (current culture); null and empty stay as they are.
        /// </summary>
        public static string CapitalizeFirstLetter(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
        }
    }
}
