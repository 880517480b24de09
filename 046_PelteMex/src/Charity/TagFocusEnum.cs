/*
 * Lists the focus a TagClass carries; Generic is its only value.
 */
namespace Charity
{
    public enum TagFocusEnum
    {
        Generic
    }
}
