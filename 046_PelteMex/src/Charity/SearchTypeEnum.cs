namespace Charity
{
    /// <summary>
    /// How a search term is matched against symbols and words.
    /// </summary>
    public enum SearchTypeEnum
    {
        Beginning,
        WordExact,
        LabelExact,
        LabelAnywhere,
        PartemeMatch,
        GlobalHomonym,
        SymbolatePrefs
    }
}
