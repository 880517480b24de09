namespace Charity
{
    /// <summary>
    /// The kinds of token the lexicon holds; Null stands for "not said".
    /// </summary>
    public enum TokenTypeEnum
    {
        Null,
        Symbol,
        Sense,
        Lexeme,
        Parteme
    }
}
