/*
 * Describes the word-list content tag, which can appear under the root, a talk topic or another
 * word list and holds word and personal items. Its type map is left empty. Instead, an override of
 * GetChildIdentifiers builds a new attribute chain per request, keyed on whether the child is a
 * nested list or an intent.
 */
using System.Collections.Generic;
using Briteza.AccessIt;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagWordList : SnapTagBase
    {
        /// <inheritdoc />
        protected override Dictionary<System.Type, IAttributeCollection> ChildrenIdentifiers { get; set; } = new Dictionary<System.Type, IAttributeCollection>();

        public SnapTagWordList()
            : base(new SnapEmptyTagAttribute(), BaseContentType.WordLists)
        {
        }

        public SnapTagWordList(string commaSepAttributes)
            : base(commaSepAttributes, BaseContentType.WordLists)
        {
        }

        /// <summary>
        /// A new collection is made on every read, so callers get an unshared chain holding only a
        /// List element.
        /// </summary>
        public static IAttributeCollection RootAttributes
            => new SnapAttributeCollection(new SnapDataAttribute("List"));

        /// <inheritdoc />
        public override string TagType => ContentType.ToString();

        /// <inheritdoc />
        public override IContentTag Factory(bool bCopySelf)
        {
            var factory = new SnapTagWordList();
            if (bCopySelf)
            {
                factory.TagAttributes.AddRange(TagAttributes);
            }

            return factory;
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            yield return new SnapTagIntent(IntentType.Word);
            yield return new SnapTagIntent(IntentType.Personal);
            // Listing itself as both child and parent lets word lists nest.
            yield return new SnapTagWordList();
            yield return new SnapTagCurrentNode();
            yield return new SnapTagEmpty();
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownParentTags()
        {
            yield return new SnapTagRoot();
            yield return new SnapTagTalkTopic();
            yield return new SnapTagWordList();
        }

        /// <inheritdoc />
        public override IAttributeCollection GetChildIdentifiers(IContentTag childTagType)
        {
            // A nested list is identified by a List element followed by a List whose ListType is
            // WordList.
            if (childTagType is SnapTagWordList)
            {
                return new SnapAttributeCollection
                {
                    new SnapDataAttribute("List"),
                    new SnapDataAttribute("List") { { "ListType", "WordList" } }
                };
            }

            // Non-intent tags, or a null child, get an empty collection.
            if (!(childTagType is SnapTagIntent intentData))
            {
                return new SnapAttributeCollection();
            }

            switch (intentData.CurrentType)
            {
                // Personal items need only a bare Item element, while Word items need an enclosing
                // List and an Item typed Word; any other intent gets an empty collection.
                case IntentType.Personal:
                    return new SnapAttributeCollection(new SnapDataAttribute("Item"));

                case IntentType.Word:
                    return new SnapAttributeCollection
                    {
                        new SnapDataAttribute("List"),
                        new SnapDataAttribute("Item") { {"Type", "Word"} }
                    };
                default:
                    return new SnapAttributeCollection();
            }
        }
    }
}
