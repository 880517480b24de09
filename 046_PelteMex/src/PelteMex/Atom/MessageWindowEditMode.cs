namespace PelteMex.Atom
{
    /// <summary>
    /// What a message window takes from the keyboard: nothing, text, or text shown as symbols.
    /// </summary>
    public enum MessageWindowEditMode
    {
        None,
        Sentence,
        Symbol
    }
}
