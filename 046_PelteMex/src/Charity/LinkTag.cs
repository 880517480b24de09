namespace Charity
{
    /// <summary>
    /// A relation tag that names the ID of the sense it links to.
    /// </summary>
    public class LinkTag : RelationTag
    {
        private int _linkID;

        public LinkTag(TagCore tagCore, int linkID, TagRelationEnum tagRelation) : base(tagCore, tagRelation)
        {
            _linkID = linkID;
        }

        public override int LinkID
        {
            get { return _linkID; }
            set { _linkID = value; }
        }

        public override Tag CreateReferenceCopy()
        {
            return new LinkTag(TagCore, _linkID, TagRelation);
        }
    }
}
