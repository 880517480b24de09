/*
 * Tag for a social narrative behavior support. Its parent is a talk-topic tag, and the only tag
 * allowed below it is the empty tag. GetChildDataIdentifiers maps the title and six narrative
 * lines to the same three data attributes, told apart by the Name on SpecialData; other items
 * throw.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagBehaviorSupportSocialNarrative : SnapTagBehaviorSupportBase
    {
        /// <summary>
        /// Built from the empty attribute, so TagAttributes starts as an empty list that Factory
        /// can append to.
        /// </summary>
        public SnapTagBehaviorSupportSocialNarrative()
            : base(new SnapEmptyTagAttribute(), BaseContentType.BehaviorSupportSocialNarrative)
        {
        }

        public SnapTagBehaviorSupportSocialNarrative(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.BehaviorSupportSocialNarrative)
        {
        }

        /// <summary>
        /// This dictionary stays empty, so GetChildIdentifiers inherited from SnapTagBase returns
        /// an empty collection for every child type.
        /// </summary>
        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();

        /// <summary>
        /// The type name is the content type's enum name, which Serialize places after any parent
        /// path, e.g. "Parent.BehaviorSupportSocialNarrative,attr".
        /// </summary>
        public override string TagType => ContentType.ToString();

        /// <summary>
        /// Copying keeps the attribute strings in order; without bCopySelf, the new tag has no
        /// attributes.
        /// </summary>
        public override IContentTag Factory(bool bCopySelf)
        {
            SnapTagBehaviorSupportSocialNarrative retval = new SnapTagBehaviorSupportSocialNarrative();
            if (bCopySelf)
            {
                retval.TagAttributes.AddRange(TagAttributes);
            }

            return retval;
        }

        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            yield return new SnapTagEmpty();
        }

        public override IEnumerable<IContentTag> KnownParentTags()
        {
            yield return new SnapTagTalkTopic();
        }

        public override IAttributeCollection GetChildDataIdentifiers(BehaviorSupportItem behaviorSupportItem)
        {
            switch (behaviorSupportItem)
            {
                // Seven items share one lookup. For example, SocalNarLine3 yields ActivityData,
                // ComplexType and SpecialData with Name "SocalNarLine3".
                case BehaviorSupportItem.Title:
                case BehaviorSupportItem.SocalNarLine1:
                case BehaviorSupportItem.SocalNarLine2:
                case BehaviorSupportItem.SocalNarLine3:
                case BehaviorSupportItem.SocalNarLine4:
                case BehaviorSupportItem.SocalNarLine5:
                case BehaviorSupportItem.SocalNarLine6:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("ActivityData"),
                        new SnapDataAttribute("ComplexType"),
                        new SnapDataAttribute("SpecialData")
                        {
                            { "Name", $"{behaviorSupportItem}" }
                        }
                    };
                // Items outside these seven, such as First or Activity1, throw
                // NotImplementedException.
                default:
                    throw new NotImplementedException(
                        $"{nameof(SnapTagBehaviorSupportSocialNarrative)} Developer Error: attempting to get identifiers for unsupported visual support item {{{behaviorSupportItem}}}");
            }
        }
    }
}
