/*
 * Converts between attributed text (a string plus attribute ranges) and a minimal HTML document,
 * in both directions. ToHtml encodes the text and turns each attribute range into a start and an
 * end tag item. It sorts those items so tags nest and abut correctly, splices them into the
 * encoded text, maps newlines and spaces to HTML, and wraps the result in html, head and body.
 * ToAttributedText strips raw line breaks and non-content nodes, then walks the body tree
 * recursively, feeding text and bold, italic or underline ranges into an HtmlParseState that
 * builds the result.
 */
using HtmlAgilityPack;
using Snap.Core.Common;
using Snap.Core.LanguageModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Briteza.DataStructures;

namespace Snap.Core.Utilities
{
    public static class AttributedTextConverter
    {
        public static string ToHtml(IAttributedText attributedText)
        {
            if (attributedText == null) return null;

            string htmlText = HttpUtility.HtmlEncode(attributedText.Text);

            var textAttributes = attributedText.GetTextRangesForAttributes(TextAttribute.All);

            // With no attribute ranges the encoded text is used as is, apart from the whitespace
            // step below.
            if (textAttributes.Any())
            {
                var tags = new List<HtmlTagItem>();
                foreach (var item in textAttributes)
                {
                    var attributes = item.Item1;
                    var range = item.Item2;

                    int start = range.Location;
                    // End is exclusive: a range at Location 2 with Length 3 covers indices 2 to 4,
                    // and its end tag goes before index 5.
                    int end = range.Location + range.Length;

                    // Each range yields a pair of items that know each other's index, which
                    // CompareTo uses to order tags that share an index.
                    tags.Add(new StartHtmlTagItem(start, attributes, end));
                    tags.Add(new EndHtmlTagItem(end, attributes, start));
                }
                // Sorting yields ascending SourceIndex order, which the offset bookkeeping below
                // depends on.
                tags.Sort();

                var sb = new StringBuilder(htmlText);
                int offset = 0;

                foreach (var item in tags)
                {
                    string tagString = item.GetTagString();
                    // The insert point is the encoded length of the text before SourceIndex plus
                    // all tag characters inserted so far. For text "a<b" and an item at index 2,
                    // the prefix "a<" encodes to five characters, so with no earlier tags the tag
                    // goes at 5. Because items arrive in ascending order, every earlier tag lies
                    // before this point.
                    sb.Insert(HttpUtility.HtmlEncode(attributedText.Text.Substring(0, item.SourceIndex)).Length + offset, tagString);
                    offset += tagString.Length;
                }

                htmlText = sb.ToString();
            }

            // Runs after tag insertion, and the inserted tags contain no spaces or newlines, so
            // only text changes: a newline becomes <br> and each space becomes &nbsp;, which
            // DecodeHtmlText reverses.
            htmlText = ConvertStandardToHtmlWhitespace(htmlText);

            // The meta tag is added after the whitespace step, so the space inside it is not
            // replaced.
            return StartTag(HtmlTag) + StartTag(HeadTag) + MetaTag + EndTag(HeadTag) + StartTag(BodyTag) + StartTag(ParagraphTag) + htmlText + EndTag(ParagraphTag)
                + EndTag(BodyTag) + EndTag(HtmlTag);
        }

        public static IAttributedText ToAttributedText(string htmlText)
        {
            // Raw line breaks are dropped before parsing, so newlines in the result come only from
            // br and p elements in ProcessNode.
            var doc = CleanUpHtml(htmlText);

            var node = doc.DocumentNode.SelectSingleNode($"//{BodyTag}");

            var parseState = new HtmlParseState();

            // Body children are handled in document order, and each call appends to the shared
            // parse state.
            foreach (var childNode in node.ChildNodes)
            {
                ProcessNode(childNode, parseState);
            }

            return parseState.CreateAttributedText();
        }

        private static readonly string HtmlTag = "html";
        private static readonly string HeadTag = "head";
        private static readonly string MetaTag = "<meta charset=\"utf-16\">";
        private static readonly string BodyTag = "body";
        private static readonly string ParagraphTag = "p";
        private static readonly string BoldTag = "b";
        private static readonly string ItalicTag = "i";
        private static readonly string UnderlineTag = "u";
        /// <summary>
        /// The &lt;br&gt; start-tag form is also what ConvertHtmlToStandardWhitespace looks for, so
        /// the two whitespace helpers round-trip newlines.
        /// </summary>
        private static readonly string BreakTag = "br"; 

        /// <summary>
        /// HTML does not collapse &amp;nbsp; the way it collapses ordinary whitespace, so runs of
        /// spaces survive; on input it maps back to a plain space.
        /// </summary>
        private static readonly string HtmlSpaceCharacter = "&nbsp;";

        private static HtmlDocument CleanUpHtml(string htmlText)
        {
            htmlText = RemoveLineBreaks(htmlText);

            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(htmlText);

            RemoveUninterestingNodes(htmlDoc);

            return htmlDoc;
        }
        
        /// <summary>
        /// HtmlAgilityPack returns null from SelectNodes when nothing matches; this substitutes an
        /// empty collection so callers can loop without a null check.
        /// </summary>
        private static HtmlNodeCollection SafeSelectNodes(this HtmlNode node, string selector)
        {
            return node.SelectNodes(selector) ?? new HtmlNodeCollection(node);
        }

        private static void RemoveUninterestingNodes(HtmlDocument htmlDoc)
        {
            // Comments, script, style and head nodes are removed anywhere in the tree, so their
            // text never reaches ProcessNode; this also drops the meta tag that ToHtml writes.
            foreach (var node in htmlDoc.DocumentNode.SafeSelectNodes("//comment() | //script | //style | //head"))
            {
                node.ParentNode.RemoveChild(node);
            }
        }

        private static void ProcessNode(HtmlNode currentNode, HtmlParseState parseState)
        {
            if (currentNode.NodeType == HtmlNodeType.Text)
            {
                parseState.AddText(DecodeHtmlText(currentNode.InnerText));
            }

            if (currentNode.NodeType == HtmlNodeType.Element)
            {
                var attribute = HtmlTagToTextAttribute(currentNode.Name);
                if (attribute != TextAttribute.None)
                {
                    var text = DecodeHtmlText(currentNode.InnerText);
                    // The range is recorded before the children run. It therefore starts at the
                    // current output length and spans the length of the element's decoded inner
                    // text, which its child text nodes then append.
                    parseState.AddAttribute(attribute, new Briteza.DataStructures.BritezaRange<int>(parseState.CurrentTextIndex, text.Length));
                }
                else if (currentNode.Name == BreakTag || (currentNode.Name == ParagraphTag && currentNode != currentNode.ParentNode.FirstChild))
                {
                    // br always adds a newline; p adds one unless it is its parent's first child,
                    // so a leading paragraph does not start with an empty line.
                    parseState.AddText("\n");
                }
               
                // Every element's children are walked, whether or not the element matched an
                // attribute, so nested formatting and text are kept.
                if (currentNode.HasChildNodes)
                {
                    foreach (var childNode in currentNode.ChildNodes)
                    {
                        ProcessNode(childNode, parseState);
                    }
                }
            }
        }

        private static string RemoveLineBreaks(string text)
        {
            // Removes real carriage returns and line feeds, and also the two-character sequences
            // backslash-r and backslash-n.
            return text
                .Replace("\r", "")
                .Replace("\n", "")
                .Replace("\\r", "")
                .Replace("\\n", "");
        }

        private static string DecodeHtmlText(string htmlText)
        {
            // Whitespace markup is converted before HtmlDecode so &nbsp; becomes a plain space
            // rather than a non-breaking character; literal U+00A0 characters also become spaces.
            htmlText = ConvertHtmlToStandardWhitespace(htmlText);
            htmlText = HttpUtility.HtmlDecode(htmlText);
            return htmlText;
        }

        private static string ConvertStandardToHtmlWhitespace(string standardString)
        {
            return standardString
                .Replace("\n", StartTag(BreakTag) ?? "")
                .Replace(" ", HtmlSpaceCharacter);
        }

        private static string ConvertHtmlToStandardWhitespace(string htmlString)
        {
            return htmlString
                .Replace(StartTag(BreakTag) ?? "", "\n")
                .Replace(HtmlSpaceCharacter, " ")
                .Replace('\u00A0', ' ');
        }

        /// <summary>
        /// Any other tag name, compared ordinally, yields None, which ProcessNode treats as
        /// non-formatting.
        /// </summary>
        private static TextAttribute HtmlTagToTextAttribute(string htmlTag)
        {
            if (string.Equals(htmlTag, BoldTag, StringComparison.Ordinal))
            {
                return TextAttribute.Bold;
            }

            if (string.Equals(htmlTag, ItalicTag, StringComparison.Ordinal))
            {
                return TextAttribute.Italic;
            }

            if (string.Equals(htmlTag, UnderlineTag, StringComparison.Ordinal))
            {
                return TextAttribute.Underline;
            }

            return TextAttribute.None;
        }

        /// <summary>
        /// Flags are emitted in bold, italic, underline order, and TextAttributesToEndHtmlTags
        /// closes them in reverse, so Bold|Underline gives &lt;b&gt;&lt;u&gt; and
        /// &lt;/u&gt;&lt;/b&gt;, which nest correctly.
        /// </summary>
        private static string TextAttributesToStartHtmlTags(TextAttribute attribute)
        {
            string htmlTags = string.Empty;
            if (attribute.HasFlag(TextAttribute.Bold))
            {
                htmlTags += StartTag(BoldTag);
            }
            if (attribute.HasFlag(TextAttribute.Italic))
            {
                htmlTags += StartTag(ItalicTag);
            }
            if (attribute.HasFlag(TextAttribute.Underline))
            {
                htmlTags += StartTag(UnderlineTag);
            }

            return htmlTags;
        }

        private static string TextAttributesToEndHtmlTags(TextAttribute attribute)
        {
            string htmlTags = string.Empty;
            if (attribute.HasFlag(TextAttribute.Underline))
            {
                htmlTags += EndTag(UnderlineTag);
            }
            if (attribute.HasFlag(TextAttribute.Italic))
            {
                htmlTags += EndTag(ItalicTag);
            }
            if (attribute.HasFlag(TextAttribute.Bold))
            {
                htmlTags += EndTag(BoldTag);
            }

            return htmlTags;
        }
        
        private static string StartTag(string tag)
        {
            return "<" + tag + ">";
        }

        private static string EndTag(string tag)
        {
            return "</" + tag + ">";
        }

        /// <summary>
        /// One tag position in ToHtml: SourceIndex is where it goes in the unencoded text, and
        /// OppositeTagSourceIndex is where its partner tag goes.
        /// </summary>
        abstract class HtmlTagItem : IComparable<HtmlTagItem>
        {
            protected HtmlTagItem(int sourceIndex, TextAttribute attributes, int oppositeTagIndex)
            {
                SourceIndex = sourceIndex;
                Attributes = attributes;
                OppositeTagSourceIndex = oppositeTagIndex;
            }

            public int SourceIndex { get; }
            
            public int OppositeTagSourceIndex { get; }

            public TextAttribute Attributes { get; }

            public abstract string GetTagString();

            /// <summary>
            /// For two start tags at 0 that end at 5 and 3, the one ending at 5 sorts first, so the
            /// wider range opens outside. For two end tags at 5 that start at 0 and 2, the one
            /// starting at 2 closes first. At the same index, end tags of earlier ranges come first,
            /// then start tags, then end tags of zero length ranges.
            /// </summary>
            public int CompareTo(HtmlTagItem other)
            {
                // Items at different positions simply sort by position; the checks below only
                // break ties.
                int ops1 = SourceIndex - other.SourceIndex;
                if (ops1 == 0 && SameIndexRank() != other.SameIndexRank())
                {
                    return SameIndexRank() - other.SameIndexRank();
                }
                // A start item and an end item always rank differently, so reaching here means
                // both items are of the same kind at the same index.
                if (ops1 == 0 && other.GetType() == GetType())
                {
                    // Case of open+close tag close to eachother (meaning possibly zero length range).
                    // Then we should open tag before closing now that we use space split encoding.
                    return -(OppositeTagSourceIndex - other.OppositeTagSourceIndex);
                }
                return ops1;
            }

            /// <summary>
            /// Example: bold over [0,3) and italic over [3,5) both have items at 3. Bold's end
            /// ranks 0 and italic's start ranks 1, giving &lt;/b&gt;&lt;i&gt; rather than
            /// &lt;i&gt;&lt;/b&gt;. A zero-length range at 4 has its end ranked 2, after its start,
            /// giving &lt;b&gt;&lt;/b&gt;.
            /// </summary>
            private int SameIndexRank()
            {
                if (this is EndHtmlTagItem)
                {
                    return OppositeTagSourceIndex < SourceIndex ? 0 : 2;
                }
                return 1;
            }
        }

        class StartHtmlTagItem : HtmlTagItem
        {
            public StartHtmlTagItem(int sourceIndex, TextAttribute attributes, int endTagIndex) 
                : base(sourceIndex, attributes, endTagIndex) { }

            public override string GetTagString()
            {
                return TextAttributesToStartHtmlTags(Attributes);
            }
        }

        class EndHtmlTagItem : HtmlTagItem
        {
            public EndHtmlTagItem(int sourceIndex, TextAttribute attributes, int startTagIndex) 
                : base(sourceIndex, attributes, startTagIndex) { }

            public override string GetTagString()
            {
                return TextAttributesToEndHtmlTags(Attributes);
            }
        }
        
        /// <summary>
        /// Collects plain text and attribute ranges during the tree walk; CurrentTextIndex is the
        /// output length so far and is used as the start of each new range.
        /// </summary>
        class HtmlParseState
        {
            private readonly List<(TextAttribute, BritezaRange<int>)> _attributes = new List<(TextAttribute, BritezaRange<int>)>();
            private readonly StringBuilder _stringBuilder = new StringBuilder();
            
            public int CurrentTextIndex => _stringBuilder.Length;

            public void AddText(string text)
            {
                _stringBuilder.Append(text);
            }

            public void AddAttribute(TextAttribute attribute, BritezaRange<int> range)
            {
                _attributes.Add((attribute, range));
            }

            public IAttributedText CreateAttributedText()
            {
                return new AttributedString(_stringBuilder.ToString(), _attributes);
            }
        }
    }
}
