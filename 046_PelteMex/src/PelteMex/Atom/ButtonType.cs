namespace PelteMex.Atom
{
    /// <summary>
    /// What a button is: Standard runs its actions, ButtonSymbol shows a symbol placed in it,
    /// Sentence adds its text to the message window, Symbol adds its symbol.
    /// </summary>
    public enum ButtonType
    {
        Standard,
        ButtonSymbol,
        Sentence,
        Symbol
    }
}
