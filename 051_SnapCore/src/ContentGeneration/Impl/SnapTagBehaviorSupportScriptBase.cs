/*
 * Shared base for script behavior support tags such as dialogue and monologue. It supplies the tag
 * type name, a talk-topic parent, the empty child tag, and the data identifiers for script items.
 * Subclasses provide constructors, Factory and ChildrenIdentifiers.
 */
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    public abstract class SnapTagBehaviorSupportScriptBase : SnapTagBehaviorSupportBase
    {
        protected SnapTagBehaviorSupportScriptBase(IContentTagAttribute tagAttributeFlags, BaseContentType contentType) : base(tagAttributeFlags, contentType)
        {
        }

        protected SnapTagBehaviorSupportScriptBase(string commaSepAttribs, BaseContentType contentType) : base(commaSepAttribs, contentType)
        {
        }

        /// <summary>
        /// Root lookup holding a single Script attribute. Each read builds a new collection, so
        /// changing one instance leaves later reads unaffected.
        /// </summary>
        public static IAttributeCollection RootAttributes => new SnapAttributeCollection(new SnapDataAttribute("Script"));
        /// <summary>
        /// The tag type is the content type's enum name, such as BehaviorSupportScriptDialogue for
        /// the dialogue subclass.
        /// </summary>
        public override string TagType => ContentType.ToString();

        /// <summary>
        /// Only ScriptItem is supported, and it is located by the Script and ScriptItem attributes;
        /// any other item throws NotImplementedException.
        /// </summary>
        public override IAttributeCollection GetChildDataIdentifiers(BehaviorSupportItem behaviorSupportItem)
        {
            if (behaviorSupportItem == BehaviorSupportItem.ScriptItem)
            {
                return new SnapAttributeCollection
                {
                    new SnapDataAttribute("Script"),
                    new SnapDataAttribute("ScriptItem")
                };
            }

            throw new System.NotImplementedException(
                $"{nameof(GetType)} Developer Error: attempting to get identifiers for unsupported visual support item {{{behaviorSupportItem}}}");
        }

        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            yield return new SnapTagEmpty();
        }

        public override IEnumerable<IContentTag> KnownParentTags()
        {
            yield return new SnapTagTalkTopic();
        }
    }
}
