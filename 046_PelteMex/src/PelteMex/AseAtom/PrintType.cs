namespace PelteMex.AseAtom
{
    /// <summary>
    /// How a script asks for a page to be printed: at actual size (Size1), fitted to the paper
    /// (SIze2) or centred.
    /// </summary>
    public enum PrintType
    {
        Size1,
        SIze2,
        Center
    }
}
