using System;
using System.Text;


namespace Charity
{
    using ATUtility;
    
    /// <summary>
    /// A basic unary indexing object that semantically qualifies a given object,
    /// such as a Symbol.
    /// </summary>
    public abstract class Tag
    {
        public TagCore TagCore { get; set; }

        public abstract Tag CreateReferenceCopy();
        
        /// <summary>
        /// This flag indicates the tag is not current with the tag library and might need an update. A null value might also indicate unknown status.
        /// </summary>
        public virtual bool IsOutdated
        {
            get { return false; }    // Should be overridden for versions that might be outdated
            set { /* Override to do anything */ }
        }

        /// <summary>
        /// This is a read-only property that retrieves this tag's default name.
        /// </summary>
        public string TagName => TagCore.GetExtendedName();

        /// <summary>
        /// This is a read-only property that retrieves the containing space's numeric index.
        /// The default value for an an object's tag index is 0
        /// </summary>
        public int RawIndexScore => TagCore.Index;

        /// <summary>
        /// This is a read-only property the returns a containing space's score ranking. By default
        /// this is RawIndexScore multiplied by 100, but you may override this property
        /// to any ranking system you wish.
        /// </summary>
        public virtual int AdjustedIndexScore => TagCore.Index * 100;

        /// <summary>
        /// This is a read only property that returns the membership of this tag. The default value is 1.0.
        /// </summary>
        public virtual float Membership
        {
            get { return 1; }
            // The base setters for Membership, Value, TagRelation and LinkID throw. Their getters
            // return neutral defaults (1, "", Unknown, -1) so IsExactMatch can compare any two
            // tags.
            set { throw new Exception("Cannot set membership of non-MembershipTag tag");} 
        }

        /// <summary>
        /// This is a read only property that returns the value of this tag.
        /// </summary>
        public virtual String Value
        {
            get { return ""; }
            set { throw new Exception("Cannot set value of non-ValueTag tag");}
        }

        /// <summary>
        /// This is a read only property that returns the relation type of this tag. The default
        /// value is unknown.
        /// </summary>
        public virtual TagRelationEnum TagRelation
        {
            get { return TagRelationEnum.Unknown; }
            set { throw new Exception("Cannot set relation of non-RelationTag tag"); }
        }

        public virtual int LinkID
        {
            // -1 means no link. IsExactMatch ignores the link when the argument's LinkID is
            // negative.
            get { return -1; }
            set { throw new Exception("Cannot set link ID of non-LinkTag tag");}
        }
        


        /// <summary>
        /// This read only property returns the Tag's flavor (normal vs. compound).
        /// </summary>
        public virtual TagFlavorEnum TagFlavor => TagFlavorEnum.Normal;


        /// <summary>
        /// This read only property indicates the tag is compound (of either sort) when TRUE and normal
        /// when false.
        /// </summary>
        public bool IsCompound
        {
            get
            {
                // Any flavor other than Normal counts as compound.
                if (TagFlavor == TagFlavorEnum.Normal)
                    return false;
                return true;
            }
        }
        

        /// <summary>
        /// Returns a simple tag name that does not currently include the full tag composite name.
        /// To get the fully extended tag names, call GetExtendedName().
        /// </summary>
        /// <returns></returns>
        public string GetSimpleName()
        {
            // Limits the name to the branch through TagCore.DefaultParent.
            return GetExtendedName(TagCore.DefaultParent, TagNameTypeEnum.Full);
        }

        /// <summary>
        /// Returs the single (default) tag name in combination with a flag indicating the tag
        /// is a multiparent tag and therefor multiple names for the tag are possible. For the
        /// purposes of this example;
        ///     Antonym is a child of VocabularyContainer, Relation, and no other TagCore. Therefore
        ///     GetSimpleName would return "Voc.Rel.Antonym".
        ///     
        ///     Plural is a child of VocabularyContainer and Noun and no other tag. Therefore
        ///     GetSimpleName would return "Voc.Noun.Plural*".
        ///     
        /// </summary>
        /// <returns></returns>
        public string GetExtendedName() { return GetExtendedName(null, TagNameTypeEnum.Full); }

        /// <summary>
        /// Retrieves a name string for this tag containing zero or more parents. If you
        /// use the paramaterless version, the full tag name will include all current
        /// parents. The second version of this function, which allows you to pass a
        /// limiting TagCore, lets you limit the name search to a specific branch. For
        /// example, consider the "Antonym" tag. It currently could return;
        ///      "Antonym"
        ///      "Rel.Antonym"
        ///      "Vocabulary.Rel.Antonym"
        /// This overloaded function offers this additional possibility;
        ///      "Tags.Vocabulary.Semantics.Relation.Antonym"
        /// In this mode, any parents of Antonym that did not lead back to the
        /// TagCore passed in as 'limitTagCore' will be ignored.
        /// </summary>
        /// <param name="limitTagCore">Limits the tag name construction to a specific active overall name tree.</param>
        /// <returns></returns>
        public virtual string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            // A trailing "*" marks a tag with more than one parent, meaning other names for it
            // exist, as in "Voc.Noun.Plural*".
            if (TagCore.ParentCount > 1)
                return (TagCore.GetCompositeName(limitTagCore, nameType) + "*");
            else
                return (TagCore.GetCompositeName(limitTagCore, nameType));
        }

        public string GetContextualExtendedName(TagCore parentTagCore)
        { return (GetContextualExtendedName(parentTagCore, null, TagNameTypeEnum.Full)); }

        /// <summary>
        /// This version of the call allows you specify a tag you want this tag's name to be limited to. In other words,
        /// it may return a shorter name than usual, but you ensure you always start off at the same parent tag.
        /// The default return value may not include the parent you specify!
        /// </summary>
        /// <param name="limitTagCore"></param>
        /// <param name="parentTagCore"></param>
        /// <returns></returns>
        public virtual string GetContextualExtendedName(TagCore parentTagCore, TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            // With several parents, the name is the given parent's composite name plus this tag's
            // Name, joined by a backslash and ending in "*", and limitTagCore is not used. With
            // one parent, parentTagCore is not used.
            string parentName = parentTagCore.GetCompositeName(nameType);
            if (TagCore.ParentCount > 1)
                return string.Format("{0}\\{1}*", parentName, TagCore.Name);
            else
                return TagCore.GetCompositeName(limitTagCore, nameType);
        }



      
        public static string GetTagsDescription(Tag[] tags)
        {
            // Null or empty input gives "<empty>". Tags without a TagCore are skipped, so an array
            // where every tag lacks one gives an empty string.
            if (tags == null || tags.Length == 0)
                return "<empty>";

            bool firstOne = true; 

            StringBuilder sb = new StringBuilder();

            foreach (Tag tag in tags)
            {
                if (tag.TagCore == null)
                    continue;
                if (firstOne)
                {
                    sb.Append(tag.TagName);
                    firstOne = false;
                }
                else
                    sb.Append(", " + tag.TagName);
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Cores are compared by reference. Flavor is checked on the argument only: when it is
        /// Normal, value, relation, link and membership are not compared. Membership is compared as
        /// an exact float.
        /// </summary>
        public bool IsExactMatch(Tag tag)
        {
            if (TagCore != tag.TagCore)
                return false;

            if (tag.TagFlavor == TagFlavorEnum.Normal)
                return true;

            if (Value != tag.Value)
                return false;
            if (TagRelation != tag.TagRelation)
                return false;
            if (LinkID != tag.LinkID && tag.LinkID >= 0)    // -1 indicates this argument doesn't play a part
                return false;
            if (Membership != tag.Membership)
                return false;

            return true;

        }
    }
}
