namespace PelteMex.Atom
{
    /// <summary>
    /// The device context a main window is drawn and measured through.
    /// </summary>
    public interface IAtomDC
    {
        /// <summary>
        /// Records the atom's render data for the current render cycle. False when the atom lies
        /// outside the area the cycle draws, so that its children are left out as well.
        /// </summary>
        bool DrawAtom(Atom atom);
    }
}
