/*
 * Describes the sub-context content tag, which sits under a talk topic and holds phrase items
 * grouped by intent. Rather than using a type-to-attribute map, it overrides GetChildIdentifiers
 * to build a fresh attribute chain for each request. The chain is chosen from the child's intent,
 * so questions and general, positive and negative comments each resolve to their own GroupType.
 */
using System.Collections.Generic;
using Briteza.AccessIt;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagSubContext : SnapTagBase
    {
        /// <inheritdoc />
        protected override Dictionary<System.Type, IAttributeCollection> ChildrenIdentifiers { get; set; } = new Dictionary<System.Type, IAttributeCollection>();

        public SnapTagSubContext()
            : base(new SnapEmptyTagAttribute(), BaseContentType.SubContexts)
        {
        }

        /// <summary>
        /// Lets a caller supply tag attributes directly instead of the string form.
        /// </summary>
        public SnapTagSubContext(IContentTagAttribute tagAttributeFlags)
            : base(tagAttributeFlags, BaseContentType.SubContexts)
        {
        }

        public SnapTagSubContext(string commaSepAttributes)
            : base(commaSepAttributes, BaseContentType.SubContexts)
        {
        }

        /// <inheritdoc />
        public override string TagType => ContentType.ToString();

        /// <inheritdoc />
        public override IContentTag Factory(bool bCopySelf)
        {
            // The copy is a new tag; with bCopySelf its attribute list also receives this tag's
            // attributes.
            var factory = new SnapTagSubContext();
            if (bCopySelf)
            {
                factory.TagAttributes.AddRange(TagAttributes);
            }

            return factory;
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            // One intent tag is listed per phrase group, matching the four cases handled in
            // GetChildIdentifiers.
            yield return new SnapTagIntent(IntentType.Question);
            yield return new SnapTagIntent(IntentType.Comment);
            yield return new SnapTagIntent(IntentType.Positive);
            yield return new SnapTagIntent(IntentType.Negative);
            yield return new SnapTagCurrentNode();
            yield return new SnapTagEmpty();
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownParentTags()
        {
            yield return new SnapTagTalkTopic();
        }

        /// <inheritdoc />
        public override IAttributeCollection GetChildIdentifiers(IContentTag childTagType)
        {
            // Each call returns a new collection, so callers may change the result without
            // touching other tags.
            if (childTagType is SnapTagSubContext)
            {
                return new SnapAttributeCollection(new SnapDataAttribute("SubContext"));
            }

            // Any other tag type, including a null child, gets an empty collection.
            if (!(childTagType is SnapTagIntent intentData))
            {
                return new SnapAttributeCollection();
            }

            /*
             * THIS IS DEPENDENT ON BEHAVIOR-SPECIFIC ATTRIBUTES OF THE DATASTRUCTOR!
             * Item[GroupType] = "Questions"
             * Item[GroupType] = "GeneralComments"
             * Item[GroupType] = "PositiveComments"
             * Item[GroupType] = "NegativeComments"
             */
            switch (intentData.CurrentType)
            {
                // For example, a Question intent resolves to a SubContext element followed by an
                // Item whose GroupType is Questions and whose Type is Phrase; the other three
                // cases differ only in GroupType.
                case IntentType.Question:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("SubContext"),
                        new SnapDataAttribute("Item") { {"GroupType", "Questions"}, { "Type", "Phrase" } }
                    };
                case IntentType.Comment:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("SubContext"),
                        new SnapDataAttribute("Item") { {"GroupType", "GeneralComments"}, { "Type", "Phrase" } }
                    };
                case IntentType.Positive:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("SubContext"),
                        new SnapDataAttribute("Item") { {"GroupType", "PositiveComments"}, { "Type", "Phrase" } }
                    };
                case IntentType.Negative:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("SubContext"),
                        new SnapDataAttribute("Item") { {"GroupType", "NegativeComments"}, { "Type", "Phrase" } }
                    };
                // Intents outside the four phrase groups, such as Word or Personal, get an empty
                // collection.
                default:
                    return new SnapAttributeCollection();
            }
        }
    }
}
