/*
 * Declares a tag helper type enumeration whose only member is Normal.
 */
namespace Charity
{
    public enum TagHelperTypeEnum
    {
        Normal
    }
}
