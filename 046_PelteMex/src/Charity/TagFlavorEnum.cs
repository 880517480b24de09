/*
 * Declares a tag flavor enumeration whose only member is Normal.
 */
namespace Charity
{
    public enum TagFlavorEnum
    {
        Normal
    }
}
