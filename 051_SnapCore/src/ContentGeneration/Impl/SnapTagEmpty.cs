using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// A leaf tag with a fixed Empty content type and no child tags.
    /// </summary>
    public class SnapTagEmpty : SnapTagBase
    {
        public SnapTagEmpty() : base(new SnapEmptyTagAttribute(), BaseContentType.Empty)
        {
        }

        /// <summary>
        /// Null or empty input leaves TagAttributes null.
        /// </summary>
        public SnapTagEmpty(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.Empty)
        {
        }

        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();

        public override string TagType => ContentType.ToString();

        public override IContentTag Factory(bool bCopySelf)
        {
            // Ignores bCopySelf, so attributes given through the string constructor are not
            // carried to the copy.
            return new SnapTagEmpty();
        }

        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            //There cannot be any child tags branching off an Empty node
            yield break;
        }

        public override IEnumerable<IContentTag> KnownParentTags()
        {
            // as an empty node, any other node (and only a node like this) can precede as a parent for this node - the logic 
            // is in tag factory
            yield break;
        }
    }
}
