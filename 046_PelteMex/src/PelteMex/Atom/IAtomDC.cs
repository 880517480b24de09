namespace PelteMex.Atom
{
    /// <summary>
    /// The device context a main window is drawn and measured through.
    /// </summary>
    public interface IAtomDC
    {
    }
}
