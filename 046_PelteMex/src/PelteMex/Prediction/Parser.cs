using System.Collections.Generic;

namespace PelteMex.Prediction
{
    /// <summary>
    /// Splits text into entries: runs of word characters (letters, digits, apostrophe, hyphen)
    /// and single other characters.
    /// </summary>
    public class Parser
    {
        public static Parser Instance { get; } = new Parser();

        /// <summary>
        /// The entries of the text in order; white space is kept only when keepWhiteSpace is set.
        /// Returns null for null text.
        /// </summary>
        public List<string> GetEntryList(string text, bool keepWhiteSpace)
        {
            if (text == null)
                return null;
            List<string> entries = new List<string>();
            int start = -1;
            for (int i = 0; i <= text.Length; i++)
            {
                bool wordChar = i < text.Length && IsWordCharacter(text[i]);
                if (wordChar)
                {
                    if (start < 0)
                        start = i;
                    continue;
                }
                if (start >= 0)
                {
                    entries.Add(text.Substring(start, i - start));
                    start = -1;
                }
                if (i < text.Length && (keepWhiteSpace || !char.IsWhiteSpace(text[i])))
                    entries.Add(text[i].ToString());
            }
            return entries;
        }

        /// <summary>
        /// True when the entry holds a letter or digit and only word characters.
        /// </summary>
        public bool IsWord(string entry)
        {
            if (string.IsNullOrEmpty(entry))
                return false;
            bool hasLetterOrDigit = false;
            foreach (char c in entry)
            {
                if (!IsWordCharacter(c))
                    return false;
                hasLetterOrDigit |= char.IsLetterOrDigit(c);
            }
            return hasLetterOrDigit;
        }

        /// <summary>
        /// True for a non-empty run of digits.
        /// </summary>
        public bool IsPositiveInteger(string entry)
        {
            if (string.IsNullOrEmpty(entry))
                return false;
            foreach (char c in entry)
                if (!char.IsDigit(c))
                    return false;
            return true;
        }

        private static bool IsWordCharacter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '\'' || c == '-';
        }
    }
}
