namespace Brevity
{
    /// <summary>
    /// How an engine search term is matched; the same kinds as Charity's. Internal, so that the
    /// parts that import Brevity beside Charity see only Charity's.
    /// </summary>
    internal enum SearchTypeEnum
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
