/*
 * Script dialogue tag that takes its tag type, parent, child tags and script item lookup from
 * SnapTagBehaviorSupportScriptBase, so it serializes as "BehaviorSupportScriptDialogue".
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagBehaviorSupportScriptDialogue : SnapTagBehaviorSupportScriptBase
    {
        public SnapTagBehaviorSupportScriptDialogue() : base(new SnapEmptyTagAttribute(),
            BaseContentType.BehaviorSupportScriptDialogue)
        {
        }

        public SnapTagBehaviorSupportScriptDialogue(string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.BehaviorSupportScriptDialogue)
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
            SnapTagBehaviorSupportScriptDialogue retval = new SnapTagBehaviorSupportScriptDialogue();
            if (bCopySelf)
            {
                retval.TagAttributes.AddRange(TagAttributes);
            }

            return retval;
        }
    }
}
