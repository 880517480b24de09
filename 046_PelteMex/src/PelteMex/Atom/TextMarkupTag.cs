// Stand-in for the speech markup tags in their plainest form ({name} or {name value}; the real syntax is not in the first commit).
using System;
using System.Collections.Generic;

namespace PelteMex.Atom
{
    /// <summary>
    /// One markup tag in text to be spoken, with its value. The syntax is shown nowhere, so it is
    /// the plainest form: {name} or {name value} in braces, name being the TextMarkupTagType
    /// member's name in lower case ({speechrate 50}); the tags whose text is spoken or evaluated
    /// (embedslot, sayasvalue, slotvalue, slotembed, audiotext, codeembed) enclose it instead, up
    /// to {/name} or the end of the text ({slotvalue}Tom{/slotvalue}).
    /// </summary>
    public class TextMarkupTag
    {
        private static readonly Dictionary<string, TextMarkupTagType> _tagNames = CreateTagNames();

        private static readonly HashSet<TextMarkupTagType> _enclosingTypes = new HashSet<TextMarkupTagType>
        {
            TextMarkupTagType.EmbedSlot,
            TextMarkupTagType.SayAsValue,
            TextMarkupTagType.SlotValue,
            TextMarkupTagType.SlotEmbed,
            TextMarkupTagType.AudioText,
            TextMarkupTagType.CodeEmbed
        };

        private TextMarkupTag(TextMarkupTagType tagType, string stringValue, string textValue)
        {
            TagType = tagType;
            StringValue = stringValue;
            TextValue = textValue;
        }

        public TextMarkupTagType TagType { get; }

        /// <summary>
        /// The tag's value: what follows the name in the braces, or the enclosed text; null when
        /// there is none.
        /// </summary>
        public string StringValue { get; }

        /// <summary>
        /// The value as a whole number (a length in milliseconds, a rate, a pitch, a volume); 0
        /// when it is none.
        /// </summary>
        public int IntValue => int.TryParse(StringValue, out int value) ? value : 0;

        /// <summary>
        /// False only for the value "false": {speechitalic} switches on, {speechitalic false} off.
        /// </summary>
        public bool BoolValue => !string.Equals(StringValue, "false", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The name of the speech context (or language) the tag switches to.
        /// </summary>
        public string MPIContextValue => StringValue;

        /// <summary>
        /// The script expression the tag encloses.
        /// </summary>
        public string CodeValue => StringValue;

        /// <summary>
        /// The tag as it stands in the text, enclosed text and end tag included.
        /// </summary>
        public string TextValue { get; }

        /// <summary>
        /// Returns the text before the first tag (of any type when anyTag is true, else of
        /// tagType) and leaves text starting at that tag. With no such tag it returns all of the
        /// text and leaves text null; a null text gives null.
        /// </summary>
        public static string ConsumeUpToTag(TextMarkupTagType tagType, bool anyTag, ref string text)
        {
            if (text == null)
                return null;

            int start = 0;
            while ((start = text.IndexOf('{', start)) >= 0)
            {
                if (TryReadTag(text, start, out TextMarkupTagType foundType, out string _, out int _) && (anyTag || foundType == tagType))
                {
                    string before = text.Substring(0, start);
                    text = text.Substring(start);
                    return before;
                }
                start++;
            }

            string all = text;
            text = null;
            return all;
        }

        /// <summary>
        /// Reads the tag that text starts with, and for an enclosing tag its text up to the end tag
        /// or the end, and leaves text after them. Text that does not start with a tag gives an
        /// Invalid tag holding all of it, and text becomes null.
        /// </summary>
        public static TextMarkupTag ParseOne(ref string text)
        {
            if (!TryReadTag(text, 0, out TextMarkupTagType tagType, out string value, out int end))
            {
                TextMarkupTag invalid = new TextMarkupTag(TextMarkupTagType.Invalid, null, text);
                text = null;
                return invalid;
            }

            if (_enclosingTypes.Contains(tagType))
            {
                string endTag = "{/" + tagType.ToString().ToLowerInvariant() + "}";
                int endIdx = text.IndexOf(endTag, end, StringComparison.Ordinal);
                if (endIdx < 0)
                {
                    value = text.Substring(end);
                    end = text.Length;
                }
                else
                {
                    value = text.Substring(end, endIdx - end);
                    end = endIdx + endTag.Length;
                }
            }

            TextMarkupTag tag = new TextMarkupTag(tagType, value, text.Substring(0, end));
            text = text.Substring(end);
            return tag;
        }

        /// <summary>
        /// Reads {name} or {name value} at start; end is the index after its closing brace.
        /// </summary>
        private static bool TryReadTag(string text, int start, out TextMarkupTagType tagType, out string value, out int end)
        {
            tagType = TextMarkupTagType.Invalid;
            value = null;
            end = start;

            if (text == null || start >= text.Length || text[start] != '{')
                return false;

            int close = text.IndexOf('}', start + 1);
            if (close < 0)
                return false;

            string inner = text.Substring(start + 1, close - start - 1);
            int space = inner.IndexOf(' ');
            string name = space < 0 ? inner : inner.Substring(0, space);
            if (!_tagNames.TryGetValue(name, out tagType))
                return false;

            if (space >= 0)
                value = inner.Substring(space + 1);
            end = close + 1;
            return true;
        }

        private static Dictionary<string, TextMarkupTagType> CreateTagNames()
        {
            Dictionary<string, TextMarkupTagType> names = new Dictionary<string, TextMarkupTagType>();
            foreach (TextMarkupTagType tagType in Enum.GetValues(typeof(TextMarkupTagType)))
            {
                if (tagType != TextMarkupTagType.Invalid && tagType != TextMarkupTagType.AutoDetect)
                    names.Add(tagType.ToString().ToLowerInvariant(), tagType);
            }
            return names;
        }
    }
}
