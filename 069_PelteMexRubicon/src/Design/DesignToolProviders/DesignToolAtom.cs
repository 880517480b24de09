namespace PelteMex.Rubicon.Design.DesignToolProviders
{
    /// <summary>
    /// One atom a design tool offers to place; it is not on any page yet.
    /// </summary>
    public class DesignToolAtom
    {
        public DesignToolAtom(Atom.Atom targetAtom)
        {
            TargetAtom = targetAtom;
        }

        public Atom.Atom TargetAtom { get; }
    }
}
