namespace Charity
{
    /// <summary>
    /// The root core of a tag branch ("Form", "Library", "Link"...).
    /// </summary>
    public class TagClass : TagCore
    {
        public TagFocusEnum TagFocus { get; set; }

        public TagClass(string name, TagFocusEnum tagFocus) : base(name)
        {
            TagFocus = tagFocus;
        }
    }
}
