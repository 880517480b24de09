/*
 * Uppercases the first letter of each space-separated word using the given culture's casing rules,
 * or Strings.Culture when none is given, and leaves the rest of each word unchanged.
 */
using System.Globalization;
using Snap.Core.Locale;

namespace Snap.Core.Common
{
  internal sealed class SnapTitleCaseProvider : ITitleCaseProvider
  {
    public string ToTitleCase(string input, CultureInfo culture = null)
    {
      culture = culture ?? Strings.Culture;

      string[] words = input.Split(' ');
      if (words.Length == 0)
      {
        words = new string[] { input };
      }

      TextInfo textInfo = culture.TextInfo;

      string output = "";
      for (int i = 0; i < words.Length; i++)
      {
        string inputString = words[i];

        // Empty words from repeated spaces are skipped, so "a  b" becomes "A B".
        if (string.IsNullOrEmpty(inputString))
        {
          continue;
        }

        string firstLetter = inputString[0].ToString();
        firstLetter = textInfo.ToUpper(firstLetter);

        output += firstLetter + inputString.Substring(1);
        if (i < (words.Length - 1))
        {
          output += " ";
        }
      }

      return output;
    }
  }
}
