/*
 * Script monologue tag that takes everything except construction, copying and its empty
 * ChildrenIdentifiers from SnapTagBehaviorSupportScriptBase, so it serializes as
 * "BehaviorSupportScriptMonologue".
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagBehaviorSupportScriptMonologue : SnapTagBehaviorSupportScriptBase
    {
        public SnapTagBehaviorSupportScriptMonologue() : base(new SnapEmptyTagAttribute(),
            BaseContentType.BehaviorSupportScriptMonologue)
        {
        }

        public SnapTagBehaviorSupportScriptMonologue(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.BehaviorSupportScriptMonologue)
        {
        }

        /// <summary>
        /// This dictionary is empty, so the inherited GetChildIdentifiers yields an empty
        /// collection.
        /// </summary>
        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();


        /// <summary>
        /// Copying relies on the parameterless constructor leaving TagAttributes as an empty list.
        /// </summary>
        public override IContentTag Factory(bool bCopySelf)
        {
            SnapTagBehaviorSupportScriptMonologue retval = new SnapTagBehaviorSupportScriptMonologue();
            if (bCopySelf)
            {
                retval.TagAttributes.AddRange(TagAttributes);
            }

            return retval;
        }
    }
}
