namespace Charity
{
    /// <summary>
    /// A tag that ties its token to another by a relation (antonym, ...).
    /// </summary>
    public class RelationTag : Tag
    {
        private TagRelationEnum _tagRelation;

        public RelationTag(TagCore tagCore, TagRelationEnum tagRelation)
        {
            TagCore = tagCore;
            _tagRelation = tagRelation;
        }

        public override TagRelationEnum TagRelation
        {
            get { return _tagRelation; }
            set { _tagRelation = value; }
        }

        public override Tag CreateReferenceCopy()
        {
            return new RelationTag(TagCore, _tagRelation);
        }
    }
}
