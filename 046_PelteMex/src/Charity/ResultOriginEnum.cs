namespace Charity
{
    /// <summary>
    /// Why a search result is in the result list.
    /// </summary>
    public enum ResultOriginEnum
    {
        ContentMatch,
        CurrentTagMatch,
        CurrentCategoryMatch
    }
}
