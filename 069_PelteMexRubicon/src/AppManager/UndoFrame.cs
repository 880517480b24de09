using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Atom;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// One named state of pages kept for undo: the saved data of every atom on them and the
    /// children of every container, so that restoring brings back moved, edited, added and
    /// removed atoms alike.
    /// </summary>
    public class UndoFrame
    {
        private readonly List<Page> _pages = new List<Page>();
        private readonly Dictionary<Atom.Atom, string> _atomData = new Dictionary<Atom.Atom, string>();
        private readonly Dictionary<AtomOpen, List<Atom.Atom>> _children = new Dictionary<AtomOpen, List<Atom.Atom>>();

        public UndoFrame(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The name of the edit; null when the frame only updates the current state.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Takes the page's present state into the frame. A null page adds nothing.
        /// </summary>
        public void Add(Page page)
        {
            if (page == null)
                return;

            _pages.Add(page);
            Capture(page);
        }

        /// <summary>
        /// Puts the pages back in the state the frame took: containers get their children back,
        /// then every atom its data.
        /// </summary>
        public void Restore()
        {
            foreach (var container in _children)
            {
                foreach (var child in container.Key.Children.ToList())
                    container.Key.RemoveChild(child);
                foreach (var child in container.Value)
                    container.Key.AddChild(child);
            }

            foreach (var atom in _atomData)
            {
                var node = new XPathDocument(new StringReader(atom.Value)).CreateNavigator();
                node.MoveToFirstChild();
                atom.Key.Load(node, true);
            }

            foreach (var page in _pages)
                page.Invalidate();
        }

        private void Capture(Atom.Atom atom)
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                atom.Save(writer);
            _atomData[atom] = xml.ToString();

            if (atom is AtomOpen container)
            {
                _children[container] = new List<Atom.Atom>(container.Children);
                foreach (var child in container.Children)
                    Capture(child);
            }
        }
    }
}
