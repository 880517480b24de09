namespace PelteMex.Atom
{
    /// <summary>
    /// What an on-screen keyboard is asked to type, so it can show the fitting layout.
    /// </summary>
    public enum KeyboardIntent
    {
        Text,
        RichText,
        Number,
        Internet,
        Phone,
        Datetime,
        Symbol
    }
}
