namespace PelteMex.Rubicon.Atoms
{
    /// <summary>
    /// Finds an atom of the open windows by its id; null when there is none.
    /// </summary>
    public interface IAtomLookup
    {
        Atom.Atom FindAtomById(string atomId);
    }
}
