/*
 * The name form GetCompositeName takes; Full, its only value, is the overloads' default.
 */
namespace Charity
{
    public enum TagNameTypeEnum
    {
        Full
    }
}
