/*
 * Describes the top content tag, which has no parents and leads to talk topics and word lists.
 * Each of these two children is identified by a fixed attribute chain that starts at a Root
 * element carrying an LCLName value. These chains are held in static collections shared by every
 * root tag.
 */
using System.Collections.Generic;
using Briteza.AccessIt;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapTagRoot : SnapTagBase
    {
        /// <summary>
        /// Talk topics are found as TalkTopic elements beneath the Root entry.
        /// </summary>
        private static readonly IAttributeCollection AttribTalkTopics = new SnapAttributeCollection(
            new List<SnapDataAttribute>
            {
                new SnapDataAttribute("Root") { {"LCLName", "SNAP Talk Topics"} },
                new SnapDataAttribute("TalkTopic"),
            });

        /// <summary>
        /// Word lists are matched as List elements whose ListType is WordList, again directly
        /// beneath Root.
        /// </summary>
        private static readonly IAttributeCollection AttribWordLists = new SnapAttributeCollection(
            new List<SnapDataAttribute>
            {
                new SnapDataAttribute("Root") { {"LCLName", "SNAP Word Lists"} },
                new SnapDataAttribute("List") { { "ListType", "WordList" }}
            });

        /// <inheritdoc />
        protected override Dictionary<System.Type, IAttributeCollection> ChildrenIdentifiers { get; set; } = new Dictionary<System.Type, IAttributeCollection>()
        {
            { typeof(SnapTagTalkTopic), AttribTalkTopics },
            { typeof(SnapTagWordList), AttribWordLists },
        };

        public SnapTagRoot()
            : base(new SnapEmptyTagAttribute(), BaseContentType.Root)
        {
        }

        public SnapTagRoot(string commaSepAttributes)
            : base(commaSepAttributes, BaseContentType.Root)
        {
        }

        /// <inheritdoc />
        public override string TagType => ContentType.ToString();

        /// <inheritdoc />
        public override IContentTag Factory(bool bCopySelf)
        {
            // The new root starts from the empty-attribute constructor; with bCopySelf it also
            // receives this tag's attributes.
            var factory = new SnapTagRoot();
            if (bCopySelf)
            {
                factory.TagAttributes.AddRange(TagAttributes);
            }

            return factory;
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            yield return new SnapTagTalkTopic();
            yield return new SnapTagWordList();
            yield return new SnapTagCurrentNode();
            yield return new SnapTagEmpty();
        }

        /// <inheritdoc />
        public override IEnumerable<IContentTag> KnownParentTags()
        { 
            // An empty sequence marks this as the top of the hierarchy.
            yield break; 
        }
    }
}
