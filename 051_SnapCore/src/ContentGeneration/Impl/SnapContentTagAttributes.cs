using System;
using System.Collections.Generic;
using System.Linq;


namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Pairs one parsed enum value with the parameter strings that followed its key in the tag.
    /// </summary>
    public interface IContentTagAttribute
    {
        /// <summary>
        ///   There can be one or more parameters to specifying one or more attribute, this class (should) parse and hold them
        /// </summary>
        IEnumerable<string> AttributeParams { get; set; }

        /// <summary>
        ///   This is what is getting flagged as true/false in an attribute collection for a tag like PAGE, BTN, SP, KEYPUT
        /// </summary>
        Enum Enum { get; }
    }

    public class SnapBtnTagAttribute : IContentTagAttribute
    {
        public SnapBtnTagAttribute(BtnAttribute btnAttribute, IEnumerable<string> attributeParams = null)
        {
            // Null parameters become an empty sequence, so the three typed attributes never expose
            // a null AttributeParams.
            AttributeParams = attributeParams ?? Enumerable.Empty<string>();
            Enum = btnAttribute;
        }


        public IEnumerable<string> AttributeParams { get; set; }
        public Enum Enum { get; }
    }

    public class SnapPageTagAttribute : IContentTagAttribute
    {
        public SnapPageTagAttribute(PageAttribute pageAttribute, IEnumerable<string> attributeParams = null)
        {
            AttributeParams = attributeParams ?? Enumerable.Empty<string>();
            Enum = pageAttribute;
        }

        public IEnumerable<string> AttributeParams { get; set; }
        public Enum Enum { get; }
    }

    public class SnapTypeTagAttribute : IContentTagAttribute
    {
        public SnapTypeTagAttribute(SnapContentType typeAttribute, IEnumerable<string> attributeParams = null)
        {
            AttributeParams = attributeParams ?? Enumerable.Empty<string>();
            Enum = typeAttribute;
        }

        public IEnumerable<string> AttributeParams { get; set; }
        public Enum Enum { get; }
    }

    /// <summary>
    /// Marks a tag built without attributes. Its Enum is always EnumLimits.InvalidEnum, and
    /// AttributeParams stays null unless it is set.
    /// </summary>
    public class SnapEmptyTagAttribute : IContentTagAttribute
    {
        public IEnumerable<string> AttributeParams { get; set; }
        public Enum Enum => EnumLimits.InvalidEnum;
    }
}
