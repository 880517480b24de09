namespace Charity
{
    /// <summary>
    /// What a token search returns and how it gets there.
    /// </summary>
    public enum SearchMethodEnum
    {
        SymbolsViaLemmas,
        PartemesViaLemmas
    }
}
