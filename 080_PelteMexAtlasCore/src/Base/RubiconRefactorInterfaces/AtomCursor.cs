namespace PelteMex.AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// A mouse pointer shape the engine asks the host to show. The shapes in use are the shared
    /// instances of AtomCursors, so two cursors are the same shape when they are the same object.
    /// </summary>
    public sealed class AtomCursor
    {
        public AtomCursor(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
