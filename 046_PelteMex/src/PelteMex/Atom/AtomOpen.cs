using System.Collections.Generic;

namespace PelteMex.Atom
{
    /// <summary>
    /// An atom that may hold child atoms.
    /// </summary>
    public class AtomOpen : Atom
    {
        public AtomOpen(MainWindow mainWindow) : base(mainWindow)
        {
        }

        /// <summary>
        /// In drawing order: the last child is on top.
        /// </summary>
        public List<Atom> Children { get; } = new List<Atom>();

        public override bool HasChildren => Children.Count > 0;

        /// <summary>
        /// Adds the child on top of the others; a child held by another atom is moved here.
        /// </summary>
        public void AddChild(Atom child)
        {
            child.Parent?.Children.Remove(child);
            Children.Add(child);
            child.Parent = this;
            child.Invalidate();
        }

        /// <summary>
        /// In a group scan a container below the target (other than a page) stands for its
        /// children as one group item, and is listed in selectAll; otherwise the container is
        /// added like any atom and then its children, in order.
        /// </summary>
        public override void AddToScreenModel(Atom target, List<IScreenModelItem> screenModel, List<Atom> selectAll, Capability capabilities,
            ScreenModelFlags flags, Atom dragAtom)
        {
            if ((flags & ScreenModelFlags.GroupScan) != ScreenModelFlags.None && target != this && !(this is Page) && HasChildren)
            {
                screenModel.Add(new AtomScreenModelItem(this, ScreenModelItemFlags.IsGroup));
                selectAll.Add(this);
                return;
            }

            base.AddToScreenModel(target, screenModel, selectAll, capabilities, flags, dragAtom);

            foreach (var child in Children)
                child.AddToScreenModel(target, screenModel, selectAll, capabilities, flags, dragAtom);
        }
    }
}
