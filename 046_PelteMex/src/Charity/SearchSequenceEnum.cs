namespace Charity
{
    /// <summary>
    /// TermOnly matches the whole search term; TermThenSentence, when the term gives nothing,
    /// matches each word of it in turn.
    /// </summary>
    public enum SearchSequenceEnum
    {
        TermOnly,
        TermThenSentence
    }
}
