/*
 * Tag for a mini-schedule behavior support. Its parent is a talk-topic tag, and the only tag
 * allowed below it is the empty tag. GetChildDataIdentifiers gives five activity slots the same
 * data attributes, told apart only by the Name on SpecialData.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagBehaviorSupportMiniSchedule : SnapTagBehaviorSupportBase
    {
        /// <summary>
        /// The empty attribute leaves TagAttributes as an empty list, which Factory needs when it
        /// copies attributes.
        /// </summary>
        public SnapTagBehaviorSupportMiniSchedule()
            : base(new SnapEmptyTagAttribute(), BaseContentType.BehaviorSupportMiniSchedule)
        {
        }

        public SnapTagBehaviorSupportMiniSchedule(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.BehaviorSupportMiniSchedule)
        {
        }

        /// <summary>
        /// This dictionary stays empty, so GetChildIdentifiers inherited from SnapTagBase returns
        /// an empty collection for any child.
        /// </summary>
        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();

        public override string TagType => ContentType.ToString();

        /// <summary>
        /// Copying keeps the attribute strings in order; without bCopySelf, the copy has no
        /// attributes.
        /// </summary>
        public override IContentTag Factory(bool bCopySelf)
        {
            SnapTagBehaviorSupportMiniSchedule retval = new SnapTagBehaviorSupportMiniSchedule();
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
                // Activity1 through Activity5 differ only in SpecialData's Name. For example,
                // Activity3 yields Name "Activity3" alongside ActivityData and ComplexType.
                case BehaviorSupportItem.Activity1:
                case BehaviorSupportItem.Activity2:
                case BehaviorSupportItem.Activity3:
                case BehaviorSupportItem.Activity4:
                case BehaviorSupportItem.Activity5:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("ActivityData"),
                        new SnapDataAttribute("ComplexType"),
                        new SnapDataAttribute("SpecialData")
                        {
                            { "Name", $"{behaviorSupportItem}" }
                        }
                    };
                // Any other item, such as Title or First, throws NotImplementedException.
                default:
                    throw new NotImplementedException(
                        $"{nameof(SnapTagBehaviorSupportMiniSchedule)} Developer Error: attempting to get identifiers for unsupported visual support item {{{behaviorSupportItem}}}");
            }
        }
    }
}
