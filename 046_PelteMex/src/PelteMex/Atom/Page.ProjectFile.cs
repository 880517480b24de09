// Stand-in for a page's part of the Atlas project file, in this build's own form (the real layout is not in the first commit): only files this build wrote can be opened.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using DataManager;
using ProjectSys;

namespace PelteMex.Atom
{
    /// <summary>
    /// A page as its project keeps it: the page's atom tree is written as XML to the first stream
    /// of its page record, and read back from it. Each atom is an atomNode element naming the
    /// atom's class, holding what the atom's Save writes and then the nodes of its children (the
    /// tree form is shown nowhere; this is a plain one).
    /// </summary>
    public partial class Page
    {
        private const string XmlNode_AtomNode = "atomNode";
        private const string XmlAttr_Type = "type";
        private const int AtomsStream = 0;

        /// <summary>
        /// The page's record in the project of its window; null when there is none.
        /// </summary>
        public MpsPage PageRecord => MainWindow?.ProjectContext?.GetPage(PageId);

        /// <summary>
        /// A new page of the window holding the atoms the record of the ID keeps; null when the
        /// window's project has no page of the ID.
        /// </summary>
        public static Page OpenPage(MainWindow mainWindow, int pageId)
        {
            MpsPage record = mainWindow?.ProjectContext?.GetPage(pageId);
            if (record == null)
                return null;

            var page = new Page(mainWindow) { PageId = pageId };
            page.LoadFromRecord(record);
            return page;
        }

        /// <summary>
        /// Writes the page's atoms to its record and the project to its file; the page is then
        /// no longer dirty. False when the page has no record or the file cannot be written.
        /// </summary>
        public bool Save()
        {
            MpsPage record = PageRecord;
            if (record == null)
                return false;

            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                SaveAtomNode(writer, this);

            if (!record.SaveSpecificAltStream(AtomsStream, (writer, tag) =>
                {
                    writer.Write(xml.ToString());
                    return true;
                }, null, RecordCompressionEnum.ZipLib))
                return false;

            if (record.DataManager == null || !record.DataManager.Save())
                return false;

            IsDirty = false;
            return true;
        }

        /// <summary>
        /// Puts back the atoms the page's record keeps in place of the page's children, dropping
        /// unsaved edits; the page is then no longer dirty. A page without a record stays as it is.
        /// </summary>
        public void Revert()
        {
            MpsPage record = PageRecord;
            if (record == null)
                return;

            foreach (var child in Children.ToList())
            {
                RemoveChild(child);
                child.Dispose();
            }

            LoadFromRecord(record);
            Invalidate();
        }

        private void LoadFromRecord(MpsPage record)
        {
            string xml = null;
            record.GetAltStream(AtomsStream)?.Load((reader, tag) =>
            {
                xml = reader.ReadString();
                return true;
            }, null);

            if (!string.IsNullOrEmpty(xml))
            {
                var node = new XPathDocument(new StringReader(xml)).CreateNavigator();
                if (node.MoveToChild(XmlNode_AtomNode, string.Empty))
                    LoadAtomNode(node, this);
            }

            IsDirty = false;
        }

        private static void SaveAtomNode(XmlWriter writer, Atom atom)
        {
            var type = atom.GetType();
            writer.WriteStartElement(XmlNode_AtomNode);
            writer.WriteAttributeString(XmlAttr_Type, type.FullName + ", " + type.Assembly.GetName().Name);
            atom.Save(writer);
            if (atom is AtomOpen open)
            {
                foreach (var child in open.Children)
                    SaveAtomNode(writer, child);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The first element that is no atomNode is the atom's own; each atomNode is a child,
        /// made anew from its class. Nodes of a class that is no atom are skipped.
        /// </summary>
        private void LoadAtomNode(XPathNavigator node, Atom atom)
        {
            bool ownLoaded = false;
            XPathNodeIterator elements = node.SelectChildren(XPathNodeType.Element);
            while (elements.MoveNext())
            {
                XPathNavigator element = elements.Current;
                if (element.Name == XmlNode_AtomNode)
                {
                    var type = Type.GetType(element.GetAttribute(XmlAttr_Type, string.Empty));
                    if (atom is AtomOpen open && type != null && typeof(Atom).IsAssignableFrom(type))
                    {
                        var child = (Atom)Activator.CreateInstance(type, MainWindow);
                        child.Parent = open;
                        LoadAtomNode(element, child);
                    }
                }
                else if (!ownLoaded)
                {
                    atom.Load(element, true);
                    ownLoaded = true;
                }
            }
        }
    }
}
