namespace Charity
{
    using ATUtility;


    /// <summary>
    /// A handy structure for pair wise combinations of tags if you need such things.
    /// </summary>
    public class TagBundle
    {
        public Tag NewTag { get; set; }
        public Tag ExistingTag { get; set; }
        /// <summary>
        /// The arguments take the existing tag first and the new tag second.
        /// </summary>
        public TagBundle(Tag existingTag, Tag newTag) { ExistingTag = existingTag; NewTag = newTag; }
    }

    /// <summary>
    /// Helpers are used when getting the selected tags among other things. It's basically
    /// a utility class that contains a tag and an occurance count that tells you how many
    /// of the sensors tracked have this tag. 
    /// </summary>
    public class TagHelper
    {
        public Tag Tag { get; set; }
        public int Count { get; set; }
        public TagHelperTypeEnum Type { get; set; }
        /// <summary>
        /// The two-argument form sets Type to Normal.
        /// </summary>
        public TagHelper(Tag tag, int count) { Tag = tag; Count = count; Type = TagHelperTypeEnum.Normal; }
        public TagHelper(Tag tag, int count, TagHelperTypeEnum type) { Tag = tag; Count = count; Type = type; }
    }


}
