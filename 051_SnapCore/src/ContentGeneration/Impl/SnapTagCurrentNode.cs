/*
 * Tag for the current node, which may sit under a parent tag and may have either a parent tag or
 * the empty tag below it.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagCurrentNode : SnapTagBase
    {
        public SnapTagCurrentNode()
            : base(new SnapEmptyTagAttribute(), BaseContentType.CurrentNode)
        {
        }
        public SnapTagCurrentNode(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.CurrentNode)
        {
        }


        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();


        /// <summary>
        /// The type name is fixed to CurrentNode, whichever constructor was used.
        /// </summary>
        public override string TagType => BaseContentType.CurrentNode.ToString();

        /// <summary>
        /// bCopySelf is ignored, so the copy never carries this tag's attributes.
        /// </summary>
        public override IContentTag Factory(bool bCopySelf)
        {
            return new SnapTagCurrentNode();
        }

        /// <summary>
        /// Either a parent tag or the empty tag may follow this one.
        /// </summary>
        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            yield return new SnapTagParent();
            yield return new SnapTagEmpty();
        }

        public override IEnumerable<IContentTag> KnownParentTags()
        {
            yield return new SnapTagParent();
        }
    }
}
