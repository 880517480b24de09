/*
 * Gives IContentTag two lookups against one enum value: SnapTagBase parses the tag's TagAttributes
 * for that value's enum type only, and the value is then matched by Equals.
 */
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Common;

namespace Snap.Core.ContentGeneration.Impl
{
    public static class ContentTagExtensions
    {
        public static bool HasAttribute(this IContentTag tag, System.Enum attributeEnum)
        {
            return SnapTagBase.GetContentAttributeEnums(tag.TagAttributes, attributeEnum.GetType()).Contains(attributeEnum);
        }

        public static IContentTagAttribute TryGetAttribute(this IContentTag tag, System.Enum attributeEnum)
        {
            // Null when nothing matches.
            return SnapTagBase.GetContentAttributes(tag.TagAttributes, attributeEnum.GetType()).FirstOrDefault(attribute => attribute.Enum.Equals(attributeEnum));
        }
    }
}
