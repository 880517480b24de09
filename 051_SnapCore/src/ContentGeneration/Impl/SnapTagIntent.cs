using System;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    ///   Tag representing all sentence intenders types of dynamic word collections - initial, subsequent and conclusions. THis
    ///   implementation pretty much just regurgitates parlance but after
    ///   I stopped worrying about the context, I was able to add some important rules as extra information that can be used
    ///   in definite answers as well as conversation.
    /// </summary>
    internal class SnapTagIntent : SnapTagBase
    {
        /// <summary>
        /// Built with the empty attribute, so TagAttributes is an empty list and Factory's AddRange
        /// can add to it.
        /// </summary>
        public SnapTagIntent(IntentType type) : base(new SnapEmptyTagAttribute(), BaseContentType.Intent)
        {
            CurrentType = type;
        }

        public SnapTagIntent(IntentType type, string commaSepAttributes) : base(commaSepAttributes,
            BaseContentType.Intent)
        {
            CurrentType = type;
        }

        /// <summary>
        /// Stays empty. GetChildIdentifiers is overridden below and does not read it: an intent
        /// child gets the Item collection and any other child an empty one.
        /// </summary>
        protected override Dictionary<Type, IAttributeCollection> ChildrenIdentifiers { get; set; } =
            new Dictionary<Type, IAttributeCollection>();

        /// <summary>
        /// The intent type is appended to the content type name, so Intent with Noun gives
        /// "IntentNoun". Each intent type therefore serializes as a distinct tag.
        /// </summary>
        public override string TagType => ContentType.ToString() + CurrentType;
        public IntentType CurrentType { get; }


        public override IContentTag Factory(bool bCopySelf)
        {
            // The copy keeps CurrentType, and attributes are copied only when bCopySelf is true.
            SnapTagIntent retval = new SnapTagIntent(CurrentType);
            if (bCopySelf)
            {
                retval.TagAttributes.AddRange(TagAttributes);
            }

            return retval;
        }

        public override IEnumerable<IContentTag> KnownChildrenTags()
        {
            // am not fan, makes code overly complex in my implementation but need some way to suggest child types can be either
            // or
            yield break;
        }

        public override IEnumerable<IContentTag> KnownParentTags()
        {
            // This is an iterator, so an IntentType outside these cases throws
            // ArgumentOutOfRangeException only when the result is enumerated.
            switch (CurrentType)
            {
                case IntentType.Question:
                case IntentType.Comment:
                case IntentType.Positive:
                case IntentType.Negative:
                    // Question, Comment, Positive and Negative sit under a sub-context tag, while Word sits
                    // under a word list tag.
                    yield return new SnapTagSubContext();
                    yield break;
                case IntentType.Word:
                    yield return new SnapTagWordList();
                    yield break;
            }

            throw new ArgumentOutOfRangeException();
        }

        // this tag also is the only tag that permits multiple different types of children - and the narrative text
        // parser should rely on this function
        public override IAttributeCollection GetChildIdentifiers(IContentTag childTagType)
        {
            // intent parent tags by contract only know of intent child tags
            return (childTagType is SnapTagIntent)
                ? new SnapAttributeCollection(new SnapDataAttribute("Item"))
                : new SnapAttributeCollection();
        }
    }
}
