/*
 * Describes the talk-topic content tag, which hangs under the root and branches into word lists,
 * sub-contexts, behavior supports and scripts. Each child tag type is tied to a static attribute
 * chain that walks from TalkTopic through a container element to the child element. These static
 * collections are shared by every instance. Children that share an element name are told apart
 * only by one attribute value, such as BehaviorType or IsMonologue.
 */
using System.Collections.Generic;
using Briteza.AccessIt;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagTalkTopic : SnapTagBase
    {
        /// <summary>
        /// Sub-contexts need no extra attribute: TalkTopic, then SubContexts, then SubContext.
        /// </summary>
        private static readonly IAttributeCollection AttribSubContexts = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("SubContexts"),
            new SnapDataAttribute("SubContext"),
        };

        /// <summary>
        /// The three behavior supports share the BehaviorSupports container and differ only in
        /// their BehaviorType value, here First-Then.
        /// </summary>
        private static readonly IAttributeCollection AttribFirstThen = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("BehaviorSupports"),
            new SnapDataAttribute("BehaviorSupport") { { "BehaviorType", "First-Then"}},
        };

        private static readonly IAttributeCollection AttribMiniSchedule = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("BehaviorSupports"),
            new SnapDataAttribute("BehaviorSupport") { { "BehaviorType", "Mini-Schedule"}},
        };

        private static readonly IAttributeCollection AttribSocialNarrative = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("BehaviorSupports"),
            new SnapDataAttribute("BehaviorSupport") { { "BehaviorType", "Social Narrative"}},
        };

        /// <summary>
        /// Monologue and dialogue scripts map to the same Script element and differ only in
        /// IsMonologue, held as the text true or false.
        /// </summary>
        private static readonly IAttributeCollection AttribScriptMonologue = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("Scripts"),
            new SnapDataAttribute("Script") { {"IsMonologue", "true"} },
        };

        private static readonly IAttributeCollection AttribScriptDialogue = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("Scripts"),
            new SnapDataAttribute("Script") { {"IsMonologue", "false"} },
        };

        /// <summary>
        /// Word lists under a talk topic sit in a Lists container, unlike the root's chain, which
        /// places them directly beneath Root.
        /// </summary>
        private static readonly IAttributeCollection AttribWordLists = new SnapAttributeCollection
        {
            new SnapDataAttribute("TalkTopic"),
            new SnapDataAttribute("Lists"),
            new SnapDataAttribute("List") { { "ListType", "WordList" } },
        };

        /// <inheritdoc />
        protected override Dictionary<System.Type, IAttributeCollection> ChildrenIdentifiers { get; set; } = new Dictionary<System.Type, IAttributeCollection>()
        {
            { typeof(SnapTagWordList), AttribWordLists },
            { typeof(SnapTagSubContext), AttribSubContexts },
            { typeof(SnapTagBehaviorSupportFirstThen), AttribFirstThen },
            { typeof(SnapTagBehaviorSupportMiniSchedule), AttribMiniSchedule },
            { typeof(SnapTagBehaviorSupportScriptMonologue), AttribScriptMonologue },
            { typeof(SnapTagBehaviorSupportScriptDialogue), AttribScriptDialogue },
            { typeof(SnapTagBehaviorSupportSocialNarrative), AttribSocialNarrative },
            { typeof(SnapTagTalkTopic), new SnapAttributeCollection( new SnapDataAttribute("TalkTopic") ) },
        };

        public SnapTagTalkTopic()
            : base(new SnapEmptyTagAttribute(), BaseContentType.TalkTopics)
        {
        }

        /// <summary>
        /// Builds a talk topic from an attribute object rather than the string form.
        /// </summary>
        public SnapTagTalkTopic(IContentTagAttribute tagAttributeFlags)
            : base(tagAttributeFlags, BaseContentType.TalkTopics)
        {
        }

        public SnapTagTalkTopic(string commaSepAttributes)
            : base(commaSepAttributes, BaseContentType.TalkTopics)
        {
        }

        /// <inheritdoc />
        public override string TagType => ContentType.ToString();

        /// <inheritdoc />
        public override IContentTag Factory(bool bCopySelf)
        {
            // The copy is a new tag; only with bCopySelf does it receive this tag's attributes.
            var factory = new SnapTagTalkTopic();
            if (bCopySelf)
            {
                factory.TagAttributes.AddRange(TagAttributes);
            }

            return factory;
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            // Word lists, sub-contexts, the three behavior supports and the two script forms are
            // listed before the current-node and empty tags.
            yield return new SnapTagWordList();
            yield return new SnapTagSubContext();
            yield return new SnapTagBehaviorSupportFirstThen();
            yield return new SnapTagBehaviorSupportMiniSchedule();
            yield return new SnapTagBehaviorSupportSocialNarrative();
            yield return new SnapTagBehaviorSupportScriptMonologue();
            yield return new SnapTagBehaviorSupportScriptDialogue();
            yield return new SnapTagCurrentNode();
            yield return new SnapTagEmpty();
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownParentTags()
        {
            // Only the root is a known parent, matching the root's own child list.
            yield return new SnapTagRoot();
        }
    }
}
