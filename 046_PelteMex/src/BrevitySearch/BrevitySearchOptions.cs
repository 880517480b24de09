namespace BrevitySearch
{
    /// <summary>
    /// How an engine search runs: in which language (null keeps the current search language) and
    /// how the term is matched.
    /// </summary>
    public class BrevitySearchOptions
    {
        public PelteMex.LWData.LanguageID? Language { get; }
        public Charity.SearchTypeEnum SearchType { get; }

        public BrevitySearchOptions(PelteMex.LWData.LanguageID? language, Charity.SearchTypeEnum searchType)
        {
            Language = language;
            SearchType = searchType;
        }
    }
}
