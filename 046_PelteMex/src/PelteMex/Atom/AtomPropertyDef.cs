namespace PelteMex.Atom
{
    /// <summary>
    /// A property of an atom offered in the editor: the property's name and its kind.
    /// </summary>
    public class AtomPropertyDef
    {
        public AtomPropertyDef(string name, AtomPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public AtomPropertyType Type { get; }
    }
}
