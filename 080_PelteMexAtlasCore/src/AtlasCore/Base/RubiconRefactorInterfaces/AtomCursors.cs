using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// The pointer shapes the engine uses: the default arrow, the text beam and the hand over
    /// something that can be clicked.
    /// </summary>
    public static class AtomCursors
    {
        public static readonly AtomCursor Default = new AtomCursor("Default");
        public static readonly AtomCursor IBeam = new AtomCursor("IBeam");
        public static readonly AtomCursor Hand = new AtomCursor("Hand");
    }
}
