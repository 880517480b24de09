using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    ///   Base Abstract Behavior Graph Content Tags Class
    /// </summary>
    public abstract class SnapTagBase : IContentTag
    {
        /// <summary>
        ///   Construct an ECSnap Content Type Tag
        /// </summary>
        /// <param name="tagAttributeFlags"> The attribute to assign to the tag as a part of creation</param>
        /// <param name="contentType">The type of Content</param>
        protected SnapTagBase(IContentTagAttribute tagAttributeFlags, BaseContentType contentType)
        {
            ContentType = contentType;
            // A null argument leaves TagAttributes null. The parameterless subclass constructors
            // pass SnapEmptyTagAttribute instead, which yields an empty list that their Factory
            // AddRange calls rely on.
            if (tagAttributeFlags != null)
            {
                TagAttributes = DeserializeContentAttributes(tagAttributeFlags);
            }
        }

        /// <summary>
        ///   Construct an ECSnap Content Type Tag
        /// </summary>
        /// <param name="commaSepAttribs"> The attribute flags to assign to the tag as a part of creation</param>
        /// <param name="contentType">The type of Content</param>
        protected SnapTagBase(string commaSepAttribs, BaseContentType contentType)
        {
            ContentType = contentType;

            // Null or empty input leaves TagAttributes null. The split keeps spaces and empty
            // entries, so "a, b,,c" gives "a", " b", "" and "c".
            if (!string.IsNullOrEmpty(commaSepAttribs))
            {
                TagAttributes = DeserializeCommaDelimitedString(commaSepAttribs).ToList();
            }
        }

        /// <summary>
        ///   Demand that child classes define their own Identifiers that are routed up to the top, allowing access to content
        ///   generators for attributes that are
        ///   expected to be conveyed through self and children elements
        /// </summary>
        protected abstract Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; }

        /// <summary>
        ///   The type of this content type mostly used for human readability and debugging
        /// </summary>
        public abstract string TagType { get; }

        protected BaseContentType ContentType { get; set; }

        /// <summary>
        ///   Serialize this tag into its canonical form expected by the node tag parser.
        /// </summary>
        public string SerializedTag
        {
            get { return Serialize(); }
        }

        /// <summary>
        ///   Attributes of this Tag
        /// </summary>
        public List<string> TagAttributes { get; protected set; }

        /// <summary>
        ///   track the parents of this tag, i.e. how we got here
        /// </summary>
        public IContentTag ParentPath { get; set; }

        /// <summary>
        ///   Get the child identifier metadata for the parent class. This is what allows us to track what metadata is desired
        ///   from
        ///   this particular type of tag, and what metadata it should expect to be available from tags below it
        /// </summary>
        /// <param name="childTagType"></param>
        /// <returns></returns>
        public virtual IAttributeCollection GetChildIdentifiers(IContentTag childTagType)
        {
            // Matches the exact runtime type only, not base types. An unknown child type gets an
            // empty collection, never null.
            return !ChildrenIdentifiers.TryGetValue(childTagType.GetType(), out var ids)
                ? new SnapAttributeCollection(Enumerable.Empty<SnapDataAttribute>())
                : ids;
        }

        /// <summary>
        ///   Factory behavior: create another of these
        /// </summary>
        /// <param name="bCopySelf"> If true, the caller is going to want this new one to contain the same attributes</param>
        /// <returns></returns>
        public abstract IContentTag Factory(bool bCopySelf);

        /// <summary>
        ///   Knows of all the possible children tags for this one.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<IContentTag> KnownChildrenTags();

        /// <summary>
        ///   knows of all it's valid parents that are permissible for this child type
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<IContentTag> KnownParentTags();

        /// <summary>
        ///   generic parser function that can provide a bunch of enums from a list of strings they expect to represent valid
        ///   enum types.
        /// </summary>
        /// <param name="strAttribList">comes from the node in the bg file.</param>
        /// <param name="enumType"></param>
        /// <returns> in order to facilitate use of IsFlagSet.... in a list of enums that we can occasionally check true on</returns>
        public static IEnumerable<IContentTagAttribute> GetContentAttributes(List<string> strAttribList, Type enumType = null)
        {
            // A null list gives an empty sequence. Parsing is deferred, so a bad attribute throws
            // when the result is enumerated, not here.
            IEnumerable<IContentTagAttribute> attribs =
                strAttribList?.Select(attrib => GetContentAttributeFromString(attrib, enumType)) ??
                new List<IContentTagAttribute>();

            return attribs;
        }

        /// <summary>
        ///   Create a list of enumerated attributes from a list of strings that were presumed to be pulled out of a node/tag
        /// </summary>
        /// <param name="strAttribList"> list of candidate strings</param>
        /// <param name="enumType">
        ///   the type to explicitly convert to - critical to disambiguation when having multiple enums with
        ///   the same values
        /// </param>
        /// <returns></returns>
        public static IEnumerable<Enum> GetContentAttributeEnums(List<string> strAttribList,
            Type enumType = null)
        {
            return GetContentAttributes(strAttribList, enumType).Select(attrib => attrib.Enum);
        }


        protected virtual string Serialize()
        {
            string path = string.Empty;
            if (ParentPath != null)
            {
                // The whole parent chain is prefixed recursively. A parent serializing to "P,a"
                // and a child with TagType "C" and attributes x, y give "P,a.C,x,y". A parent that
                // serializes to empty adds no dot.
                path = string.IsNullOrEmpty(ParentPath.SerializedTag) ? string.Empty : ParentPath.SerializedTag + ".";
            }

            string attribsList = SerializeAttributeList(TagAttributes);
            return path + TagType + (string.IsNullOrEmpty(attribsList) ? string.Empty : "," + attribsList);
        }

        /// <summary>
        ///   Serialize the tag into its original string format
        /// </summary>
        /// <param name="strings"></param>
        /// <returns></returns>
        protected string SerializeAttributeList(List<string> strings)
        {
            // A null or empty list gives an empty string. Otherwise items are joined with commas,
            // so a, b, c gives "a,b,c".
            string output = strings?.FirstOrDefault();
            if (output == null)
            {
                return string.Empty;
            }

            return strings.Skip(1).Aggregate(output, (current, str) => current + "," + str);
        }

        /// <summary>
        ///   generic member function that can provide an enum given a string it expects to be able to convert
        /// </summary>
        /// <param name="attributeString">string to parse into an attribute</param>
        /// <param name="typeEnum">
        ///   a control flag to only allow parsing one enum type vs another. This is meant to disambiguate enum name collisions
        ///   across the domains
        /// </param>
        /// <returns></returns>
        private static IContentTagAttribute GetContentAttributeFromString(string attributeString, Type typeEnum = null)
        {
            (string Item1, IEnumerable<string> Item2) tupAttribs = ParseAttributeStringAndParameters(attributeString);

            string attributeKey = tupAttribs.Item1;
            IEnumerable<string> params_ = tupAttribs.Item2;

            //Note this is the order you want to conduct attribute searches in as both SEQ and Speech have attributes that clash
            // like "NodeStart" controlling the ability to guarantee a sequential nature through attribute search - where you see
            // the tags ordered
            // based on how similar they are, make sure enums that look more alike are tackled last, where something could be
            // flagged as a match in the first if/else and have
            // meant for something else entirely in the code
            bool bSearchForBtnEnum = true;
            bool bSearchForPageEnum = true;
            // Only BtnAttribute and PageAttribute narrow the search. Any other typeEnum searches
            // both, and SnapContentType is always tried last.
            if (typeEnum != null)
            {
                if (typeEnum == typeof(BtnAttribute))
                {
                    bSearchForPageEnum = false;
                }
                else if (typeEnum == typeof(PageAttribute))
                {
                    bSearchForBtnEnum = false;
                }
            }

            IContentTagAttribute contentTagAttribute;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings, so a
            // numeric key matches the first enum tried.
            if (bSearchForBtnEnum && Enum.TryParse(attributeKey, out BtnAttribute tryParseEnum1))
            {
                contentTagAttribute = new SnapBtnTagAttribute(tryParseEnum1, params_);
            }
            else if (bSearchForPageEnum && Enum.TryParse(attributeKey, out PageAttribute tryParseEnum2))
            {
                contentTagAttribute = new SnapPageTagAttribute(tryParseEnum2, params_);
            }
            else if (Enum.TryParse(attributeKey, out SnapContentType tryParseEnum3))
            {
                contentTagAttribute = new SnapTypeTagAttribute(tryParseEnum3, params_);
            }
            else
            {
                // An unmatched key throws instead of being dropped, so one bad attribute fails
                // enumeration of the whole list.
                throw new Exception("SnapTagBase.GetContentAttributeFromString: could not parse the input string '" +
                                    attributeString + "' into a compatible enum");
            }

            return contentTagAttribute;
        }

        private static (string, IEnumerable<string>) ParseAttributeStringAndParameters(string attributeString)
        {
            string delimiter = SnapContentTagUtils.ContentAttributeParamDelimiters.Item1;
            string closingDelimiter = SnapContentTagUtils.ContentAttributeParamDelimiters.Item2;

            // Splits on each character of the opening delimiter string. The key is the text before
            // the first of them, with all whitespace removed.
            string attributeKey = attributeString.Split(delimiter.ToCharArray()).ElementAt(0);
            attributeKey = System.Text.RegularExpressions.Regex.Replace(attributeKey, @"\s+", "");


            int openingDelimiterIndx = attributeString.IndexOf(delimiter, StringComparison.Ordinal);
            int endingDelimiterIndx = attributeString.LastIndexOf(closingDelimiter, StringComparison.Ordinal);
            // The parameters are the text between the first opening delimiter and the last closing
            // one, so a closing delimiter inside them stays part of the parameter text.
            bool bHasParams = (openingDelimiterIndx >= 0) && (endingDelimiterIndx > openingDelimiterIndx);
            string paramsString = string.Empty;
            if (bHasParams)
            {
                paramsString = attributeString.Substring(openingDelimiterIndx + 1,
                    endingDelimiterIndx - (openingDelimiterIndx + 1));
            }

            // An absent or empty parameter section yields an empty sequence rather than one empty
            // string. Otherwise the parameters are split on commas without trimming.
            if (string.IsNullOrEmpty(paramsString))
            {
                return ValueTuple.Create(attributeKey, Enumerable.Empty<string>());
            }

            // pull out the parameters here
            IEnumerable<string> attributeParams = DeserializeCommaDelimitedString(paramsString);

            (string, IEnumerable<string>) output = ValueTuple.Create(attributeKey, attributeParams);

            return output;
        }

        private static IEnumerable<string> DeserializeCommaDelimitedString(string commaSepAttribs)
        {
            return commaSepAttribs.Split(",".ToCharArray());
        }

        /// <summary>
        ///   Take node tag attributes and convert them to strings for ease of use
        /// </summary>
        /// <param name="contentTagAttributes"></param>
        /// <returns>strings of the enumerated values</returns>
        private List<string> DeserializeContentAttributes(IContentTagAttribute contentTagAttributes)
        {
            List<string> strAttribs = new List<string>();
            // Null, InvalidEnum and SnapEmptyTagAttribute all mean no attributes and give an empty
            // list.
            Enum attributeFlags = contentTagAttributes?.Enum;
            if ((attributeFlags == null) || ((EnumLimits)attributeFlags == EnumLimits.InvalidEnum) ||
                (contentTagAttributes is SnapEmptyTagAttribute))
            {
                return strAttribs;
            }

            // Expands a flags value into the names of every defined member it contains, composite
            // members included. HasFlag is true for a zero-valued member, so its name is always
            // added. With A=1 and B=2, the value A|B gives "A" and "B".
            foreach (Enum item in Enum.GetValues(attributeFlags.GetType()).Cast<Enum>().Where(s => attributeFlags.HasFlag(s))
                .ToList())
            {
                strAttribs.Add(item.ToString());
            }

            return strAttribs;
        }
    }
}
