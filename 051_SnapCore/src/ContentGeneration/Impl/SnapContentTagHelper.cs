/*
 * Turns serialized content tag strings into IContentTag objects. DeserializeContentTag splits the
 * string into path segments, builds a tag from the last segment and recursively deserializes the
 * remaining segments into its ParentPath, so each tag links to the one before it in the path. Each
 * segment is read as a content type name, then attributes after the first comma; GetSnapTag maps
 * the type to a tag class. The constructor also fills two lists with one attribute object per page
 * and button attribute enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Common;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapContentTagHelper : IContentTagHelper
    {
        public SnapContentTagHelper()
        {
            AvailablePageAttributes = new List<IContentTagAttribute>();
            // SnapUtils.GetEnumAsList drives both lists, so they hold one attribute object per
            // value it returns for each enum.
            foreach (PageAttribute enumVal in SnapUtils.GetEnumAsList<PageAttribute>()) // add list of all available Page Attributes
                AvailablePageAttributes.Add(new SnapPageTagAttribute(enumVal));

            AvailableButtonAttributes = new List<IContentTagAttribute>();
            foreach (BtnAttribute enumVal in SnapUtils.GetEnumAsList<BtnAttribute>()) // add list of all available Button Attributes
                AvailableButtonAttributes.Add(new SnapBtnTagAttribute(enumVal));
        }

        public IContentTag DeserializeContentTag(string serializedTag)
        {
            if (string.IsNullOrEmpty(serializedTag))
                return null;

            List<string> tagCollection = SnapContentTagUtils.DeserializeTagCollection(serializedTag);

            string commaSepTag = tagCollection.Last(); // Finds the last (most proximal) element in the search path
            List<string> tagPaths = tagCollection.Take(tagCollection.Count - 1).ToList(); // Pulls any remaining search path elements into a new list

            // With a single segment the whole serialized string is parsed as one type and
            // attributes pair, and the tag gets no ParentPath.
            if (!tagPaths.Any()) // no parent searchs remaining in tagstring
            {
                Tuple<SnapContentType, string> snapTagData = GetSnapContentField(serializedTag);
                return GetSnapTag(snapTagData.Item1, snapTagData.Item2);
            }

            Tuple<SnapContentType, string> snapField = GetSnapContentField(commaSepTag); // pull out snap tag substring from raw tag string
            IContentTag childSnapTag = GetSnapTag(snapField.Item1, snapField.Item2); // build child of current parents tag group
            // Example: segments A, B, C give a tag for C whose ParentPath is the tag for B, whose
            // ParentPath is the tag for A; recursion depth equals the segment count.
            string hieroSupes = SnapContentTagUtils.SerializeTagStringCollection(tagPaths);
            childSnapTag.ParentPath = DeserializeContentTag(hieroSupes); // builds parent Snap Tag from the remaining unparsed sub-tag string

            return childSnapTag; // otherwise return end substring
        }

        public List<IContentTagAttribute> AvailablePageAttributes { get; }
        public List<IContentTagAttribute> AvailableButtonAttributes { get; }

        /// <summary>
        /// For a non-null substring the result is Enum.TryParse's, which is case-sensitive here;
        /// for null it stores InvalidType and returns false, because InvalidType != InvalidType is
        /// false.
        /// </summary>
        private static bool GetContentType(string tagSubstring, out SnapContentType snapContentType)
        {
            return tagSubstring != null ? Enum.TryParse(tagSubstring, out snapContentType) : (snapContentType = SnapContentType.InvalidType) != SnapContentType.InvalidType;
        }

        /// <summary>
        /// Breaks down snap tags into ContentType and ContentAttribute(s)
        /// </summary>
        /// <param name="commaSepTagLabel"></param>
        /// <returns></returns>
        private static Tuple<SnapContentType, string> GetSnapContentField(string commaSepTagLabel)
        {
            // Count 2 splits only at the first comma from the left: "TalkTopics,A,B" gives type
            // "TalkTopics" and attributes "A,B"; "Root" with no comma gives attributes as an empty
            // string.
            string[] snapContentField = commaSepTagLabel.Split(",".ToCharArray(), 2); // split first comma (right to left)

            string snapContentType = snapContentField[0]; // left, should be Enum ContentType
            string snapContentAttribute = snapContentField.Length > 1 ? snapContentField[1] : string.Empty; // right, string of one or more tag attributes

            // An unparsable type name throws NotImplementedException carrying the whole segment,
            // and the exception propagates out of every level of the recursive deserialization.
            if (!GetContentType(snapContentType, out SnapContentType contentTypeEnum))
            {
                throw new NotImplementedException("Encountered an unsupported IContentTag type: " + commaSepTagLabel);
            }

            return new Tuple<SnapContentType, string>(contentTypeEnum, snapContentAttribute);
        }

        /// <summary>
        /// Each intent content type shares SnapTagIntent with a matching IntentType; the other
        /// types get their own tag classes, which receive the attribute string unparsed, except
        /// Empty, which drops it.
        /// </summary>
        private static IContentTag GetSnapTag(SnapContentType snapType, string commaSepAttributes)
        {
            switch (snapType)
            {
                case SnapContentType.IntentQuestion:
                    return new SnapTagIntent(IntentType.Question, commaSepAttributes);
                case SnapContentType.IntentComment:
                    return new SnapTagIntent(IntentType.Comment, commaSepAttributes);
                case SnapContentType.IntentPositive:
                    return new SnapTagIntent(IntentType.Positive, commaSepAttributes);
                case SnapContentType.IntentNegative:
                    return new SnapTagIntent(IntentType.Negative, commaSepAttributes);
                case SnapContentType.IntentWord:
                    return new SnapTagIntent(IntentType.Word, commaSepAttributes);
                case SnapContentType.BehaviorSupportFirstThen:
                    return new SnapTagBehaviorSupportFirstThen(commaSepAttributes);
                case SnapContentType.BehaviorSupportMiniSchedule:
                    return new SnapTagBehaviorSupportMiniSchedule(commaSepAttributes);
                case SnapContentType.BehaviorSupportSocialNarrative:
                    return new SnapTagBehaviorSupportSocialNarrative(commaSepAttributes);
                case SnapContentType.BehaviorSupportScriptMonologue:
                    return new SnapTagBehaviorSupportScriptMonologue(commaSepAttributes);
                case SnapContentType.BehaviorSupportScriptDialogue:
                    return new SnapTagBehaviorSupportScriptDialogue(commaSepAttributes);
                case SnapContentType.IntentPersonal:
                    return new SnapTagIntent(IntentType.Personal, commaSepAttributes);

                // navigational (original "path") tag types
                case SnapContentType.Root:
                    // Root, ParentNode and CurrentNode tags are recognized by type in the node
                    // provider's path resolution to jump to the root, the parent or the starting
                    // node.
                    return new SnapTagRoot(commaSepAttributes);
                case SnapContentType.SubContexts:
                    return new SnapTagSubContext(commaSepAttributes);
                case SnapContentType.TalkTopics:
                    return new SnapTagTalkTopic(commaSepAttributes);
                case SnapContentType.WordLists:
                    return new SnapTagWordList(commaSepAttributes);
                case SnapContentType.ParentNode:
                    return new SnapTagParent(commaSepAttributes);
                case SnapContentType.CurrentNode:
                    return new SnapTagCurrentNode(commaSepAttributes);
                case SnapContentType.Empty:
                    return new SnapTagEmpty();
                // InvalidType and any value without a case give null instead of a tag.
                case SnapContentType.InvalidType: // will return default unknown type. fall through
                default:
                    return null;
            }
        }
    }
}
