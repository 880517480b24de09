using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Atom
{
    /// <summary>
    /// An atom that has no children.
    /// </summary>
    public class AtomClosed : Atom
    {
        public static string XmlNode_Object = "atomClosed";

        public AtomClosed(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public override string XmlNode_ObjectProp => XmlNode_Object;

        /// <summary>
        /// Reads the element Save writes: the atom data nested in it.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            return LoadNestedAtom(node, bDisplay);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            base.Save(writer);
            writer.WriteEndElement();
        }
    }
}
