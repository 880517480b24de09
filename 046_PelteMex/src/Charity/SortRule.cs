/*
 * Describes one sort criterion: a sort type, an optional tag core or tag, and the comparison
 * results to use. IsReversed swaps the values in LessThan and GreaterThan, so a comparer that
 * returns them reverses the order without extra logic.
 */
namespace Charity
{
    public class SortRule
    {
        #region Properties

        public SortTypeEnum SortType { get; set; }
        public TagCore TagCore { get; set; }
        public Tag Tag { get; set; }
        public string Style { get; set; }
        public int ScoreIndex { get; set; }
        public bool CompareVigorouslyOnTie { get; set; }
        public TagFocusEnum TagFocus { get; set; }
        protected bool _isReversed;
        public bool IsReversed
        {
            get
            {
                return _isReversed;
            }
            set
            {
                _isReversed = value;

                // Unreversed gives -1/1, matching the field defaults; reversed gives 1/-1.
                LessThan = (_isReversed) ? 1 : -1;
                GreaterThan = (_isReversed) ? -1 : 1;
            }
        }

        #endregion

        #region Constructors

        public SortRule(SortTypeEnum sortType) : this((TagCore)null, sortType)
        { }

        public int LessThan = -1;
        public int GreaterThan = 1;
        /// <summary>
        /// TagFocus comes from the tag core's class, or Generic when there is no tag core.
        /// </summary>
        public SortRule(TagCore tagCore, SortTypeEnum sortType)
        {
            this.TagCore = tagCore;
            this.SortType = sortType;

            if (tagCore != null)
                this.TagFocus = tagCore.TagClass.TagFocus;

            else this.TagFocus = TagFocusEnum.Generic;
        }

        /// <summary>
        /// The tag must not be null, because its TagCore is read straight away.
        /// </summary>
        public SortRule(Tag tag, SortTypeEnum sortType)
        {
            this.Tag = tag;
            this.TagCore = tag.TagCore;
            this.SortType = sortType;

            if (TagCore != null)
                this.TagFocus = TagCore.TagClass.TagFocus;
            else this.TagFocus = TagFocusEnum.Generic;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the per-run scoring state and leaves the rule's definition as is.
        /// </summary>
        public void Reset()
        {
            ScoreIndex = 0;
            CompareVigorouslyOnTie = false;
        }

        /// <summary>
        /// The tag-core and tag-class cases read TagCore, so they need a rule built with a tag
        /// core.
        /// </summary>
        public override string ToString()
        {
            switch (SortType)
            {
                case SortTypeEnum.ExactTagCore:
                case SortTypeEnum.ExactTagCorePlus:
                case SortTypeEnum.FamilyTagCore:
                case SortTypeEnum.FamilyTagCorePlus:
                    return string.Format("{0} {1}", SortType.ToString(), TagCore.GetCompositeName());
                case SortTypeEnum.TagClass:
                case SortTypeEnum.TagClassPlus:
                    return string.Format("{0} {1}", SortType.ToString(), TagCore.TagClass.GetCompositeName());
                default:
                    return string.Format("{0}", SortType.ToString());
            }
        }

        #endregion
    }
}
