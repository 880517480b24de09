namespace Charity
{
    /// <summary>
    /// How a media filter entry matches a token's tags: the tag core itself, or the core and every
    /// core below it.
    /// </summary>
    public enum FilterTypeEnum
    {
        ExactTag,
        FamilyTag
    }
}
