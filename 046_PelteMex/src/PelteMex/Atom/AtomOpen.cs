using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
    /// <summary>
    /// An atom that may hold child atoms.
    /// </summary>
    public class AtomOpen : Atom
    {
        private static string XmlNode_Object = "atomOpen";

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
        /// Takes the child out; an atom that is no child of this one stays as it is.
        /// </summary>
        public void RemoveChild(Atom child)
        {
            if (Children.Remove(child))
                child.Parent = null;
        }

        /// <summary>
        /// How the container places its children; a plain container leaves them where they are put.
        /// </summary>
        public virtual AtomLayoutType LayoutType => AtomLayoutType.None;

        /// <summary>
        /// True for a container that arranges its children itself.
        /// </summary>
        public virtual bool IsAutoArrange()
        {
            return false;
        }

        /// <summary>
        /// Sizes the child to the whole client area.
        /// </summary>
        public virtual void FillWith(Atom child)
        {
            child.BoundingBox = ClientRect;
            child.Invalidate();
        }

        /// <summary>
        /// Where a child dropped on the rectangle (window coordinates) goes: at that place,
        /// relative to this container, on top of the other children.
        /// </summary>
        public virtual AtomInsertPos GetInsertPos(RectangleF rect)
        {
            var location = Point.Round(new PointF(rect.X - ScreenRect.X, rect.Y - ScreenRect.Y));
            return new AtomInsertPos(location.X, location.Y, Children.Count);
        }

        /// <summary>
        /// Moves the atom here at the position; the parent it had is redrawn.
        /// </summary>
        public virtual void InsertAtPos(Atom atom, AtomInsertPos pos, AtomOpen oldParent)
        {
            oldParent?.Invalidate();
            atom.Parent = null;
            atom.BoundingBox = new Rectangle(pos.X, pos.Y, atom.BoundingBox.Width, atom.BoundingBox.Height);
            Children.Insert(System.Math.Min(pos.Index, Children.Count), atom);
            atom.Parent = this;
            atom.Invalidate();
        }

        /// <summary>
        /// A full copy or clone takes clones of the children with it.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            if (fullCopy && sourceAtom is AtomOpen source)
            {
                foreach (var child in source.Children)
                    AddChild((Atom)child.Clone());
            }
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

        public override string XmlNode_ObjectProp => XmlNode_Object;

        /// <summary>
        /// Whether a child of the type may be added.
        /// </summary>
        protected virtual bool CanAddChild(Atom child, Type type)
        {
            return true;
        }

        public override bool CanAddChild(Atom child)
        {
            return CanAddChild(child, child.GetType());
        }

        /// <summary>
        /// The children switch mode with their container.
        /// </summary>
        public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
        {
            foreach (var child in Children)
                child.OnModeChanged(oldMode, newMode);
        }

        /// <summary>
        /// The children's media is registered with the container's.
        /// </summary>
        public override void IncrementReferences(ProjectSys.MpsContext context)
        {
            base.IncrementReferences(context);
            foreach (var child in Children)
                child.IncrementReferences(context);
        }

        /// <summary>
        /// Reads the element Save writes: the atom data nested in it.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            return LoadNestedAtom(node, bDisplay);
        }

        /// <summary>
        /// Reads the data an atom without children saved (an AtomClosed element) into this one.
        /// </summary>
        protected bool LoadAtomClosedToAtomOpen(XPathNavigator node, bool bDisplay)
        {
            return LoadNestedAtom(node, bDisplay);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            base.Save(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The children are disposed with their container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var child in Children)
                    child.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
