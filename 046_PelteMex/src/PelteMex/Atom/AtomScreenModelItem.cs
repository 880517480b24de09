using System.Drawing;
using System.Runtime.CompilerServices;

namespace PelteMex.Atom
{
    /// <summary>
    /// The screen model item Atom.AddToScreenModel makes for one atom: the atom's screen rectangle,
    /// with an identifier that stays the same for the same atom across rebuilds.
    /// </summary>
    public class AtomScreenModelItem : IScreenModelItem
    {
        public AtomScreenModelItem(Atom atom, ScreenModelItemFlags flags)
        {
            TargetAtom = atom;
            Flags = flags;
            BoundingBox = atom.ScreenRect;
            Identifier = RuntimeHelpers.GetHashCode(atom);
        }

        public Rectangle BoundingBox { get; }
        public Atom TargetAtom { get; set; }
        public string ExternalId => TargetAtom?.UniqueId;
        public int Identifier { get; }
        public ScreenModelItemFlags Flags { get; }
        public bool Highlighted { get; set; }
        public bool Zoomed { get; set; }
        public HighlightStyle HighlightStyle { get; set; }
        public Color HighlightColor { get; set; }
        public int PendingSelectionPercentage { get; set; }
        public bool IsInjected => false;

        /// <summary>
        /// Atom items are selected through the input handler chain, never externally.
        /// </summary>
        public void DoExternalSelection()
        {
        }
    }
}
