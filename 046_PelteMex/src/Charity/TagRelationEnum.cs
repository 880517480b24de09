/*
 * Declares a tag relation enumeration whose only member is Unknown.
 */
namespace Charity
{
    public enum TagRelationEnum
    {
        Unknown
    }
}
