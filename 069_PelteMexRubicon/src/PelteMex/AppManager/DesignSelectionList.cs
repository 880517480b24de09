using System.Collections.Generic;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The selections of design mode in the order they were made; the first one is the
    /// reference the others are aligned, spaced and sized to.
    /// </summary>
    public class DesignSelectionList : List<DesignSelection>
    {
        public DesignSelection Add(SelectionFrameStyle style, Atom.Atom atom)
        {
            var selection = new DesignSelection(style, atom);
            Add(selection);
            return selection;
        }

        /// <summary>
        /// The selection of the atom; null when the atom is not selected.
        /// </summary>
        public DesignSelection Find(Atom.Atom atom)
        {
            return Find(selection => selection.Atom == atom);
        }

        public bool Contains(Atom.Atom atom)
        {
            return Find(atom) != null;
        }

        public void Invalidate(Atom.Atom target)
        {
            foreach (var selection in this)
                selection.Invalidate(target);
        }

        public void Update(Atom.Atom target)
        {
            foreach (var selection in this)
                selection.Update(target);
        }

        public void Show(Atom.Atom target, bool show)
        {
            foreach (var selection in this)
                selection.Show(target, show);
        }
    }
}
