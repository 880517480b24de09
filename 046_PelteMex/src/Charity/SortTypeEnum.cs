/*
 * Six sort choices, as three kinds each with a Plus variant.
 */
namespace Charity
{
    public enum SortTypeEnum
    {
        ExactTagCore,
        ExactTagCorePlus,
        FamilyTagCore,
        FamilyTagCorePlus,
        TagClass,
        TagClassPlus
    }
}
