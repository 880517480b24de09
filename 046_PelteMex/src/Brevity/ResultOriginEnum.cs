namespace Brevity
{
    /// <summary>
    /// Why a result is in an engine result list: found by its content, or put first for another
    /// reason (as the symbolate preferences are).
    /// </summary>
    public enum ResultOriginEnum
    {
        ContentMatch,
        UnknownPrimary
    }
}
