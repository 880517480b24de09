namespace Charity
{
    /// <summary>
    /// Which kind of token a tag core's reference points back to.
    /// </summary>
    public enum TagReferenceType
    {
        Symbol,
        Sense,
        Lexeme
    }
}
