/*
 * Describes the parent-node content tag, which has no child identifiers of its own. It may sit
 * under another parent node and can have parent, current-node or empty tags as children.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagParent : SnapTagBase
    {
        /// <inheritdoc />
        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } = new Dictionary<Type, IAttributeCollection>();

        public SnapTagParent()
            : base(new SnapEmptyTagAttribute(), BaseContentType.ParentNode)
        {
        }

        public SnapTagParent(string commaSepAttributes)
            : base(commaSepAttributes, BaseContentType.ParentNode)
        {
        }

        /// <inheritdoc />
        public override string TagType => BaseContentType.ParentNode.ToString();

        /// <inheritdoc />
        public override IContentTag Factory(bool bCopySelf)
        {
            // The result is a fresh tag; attributes are added to it only when bCopySelf is true
            // and this tag's attribute collection is not null.
            SnapTagParent retval = new SnapTagParent();
            if (bCopySelf && TagAttributes != null)
            {
                retval.TagAttributes.AddRange(TagAttributes);
            }

            return retval;
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            // Listing itself as a child lets parent tags chain to any depth.
            yield return new SnapTagParent();
            yield return new SnapTagCurrentNode();
            yield return new SnapTagEmpty();
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownParentTags()
        {
            yield return new SnapTagParent();
        }
    }
}
