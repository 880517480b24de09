/*
 * Tag for a first-then behavior support. Its parent is a talk-topic tag, and the only tag allowed
 * below it is the empty tag. GetChildDataIdentifiers returns the data attributes that locate the
 * First, Then and Title items, and throws for any other item.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagBehaviorSupportFirstThen : SnapTagBehaviorSupportBase
    {
        /// <summary>
        /// The empty attribute leaves TagAttributes as an empty list, which Factory relies on when
        /// it copies attributes.
        /// </summary>
        public SnapTagBehaviorSupportFirstThen() : base(new SnapEmptyTagAttribute(), BaseContentType.BehaviorSupportFirstThen)
        {
        }

        public SnapTagBehaviorSupportFirstThen(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.BehaviorSupportFirstThen)
        {
        }

        /// <summary>
        /// This dictionary stays empty, so the inherited GetChildIdentifiers returns an empty
        /// collection for every child type.
        /// </summary>
        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();

        public override string TagType => ContentType.ToString();

        /// <summary>
        /// When bCopySelf is true, the new tag gets the same attribute strings in the same order;
        /// otherwise it has none.
        /// </summary>
        public override IContentTag Factory(bool bCopySelf)
        {
            SnapTagBehaviorSupportFirstThen retval = new SnapTagBehaviorSupportFirstThen();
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
                // All three items share one lookup: ActivityData, ComplexType, and SpecialData
                // whose Name is the item's enum name. For example, Then gives Name "Then".
                case BehaviorSupportItem.First:
                case BehaviorSupportItem.Then:
                case BehaviorSupportItem.Title:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("ActivityData"),
                        new SnapDataAttribute("ComplexType"),
                        new SnapDataAttribute("SpecialData")
                        {
                            { "Name", $"{behaviorSupportItem}" }
                        }
                    };
                default:
                    throw new NotImplementedException(
                        $"{nameof(SnapTagBehaviorSupportFirstThen)} Developer Error: attempting to get identifiers for unsupported visual support item {{{behaviorSupportItem}}}");
            }
        }
    }
}
