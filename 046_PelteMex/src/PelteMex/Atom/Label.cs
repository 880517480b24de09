/*
 * Holds a label's text, font, justification, alignment and growth direction, and writes and reads
 * them as one XML element. Save writes each value as a child element and then has the base class
 * write its own element inside. Load walks the child elements, sets each known value and hands the
 * base element to the base class.
 */
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// A text label in a font.
    /// </summary>
    public partial class Label : AtomClosed
    {
        public Label(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public FontDescr Font { get; set; }

        public override string FriendlyObjectName => "Label";

        /// <summary>
        /// new hides the base class's static field of the same name, so this class and its base
        /// each keep their own element name.
        /// </summary>
        public static new string XmlNode_Object = "label";

        public override string XmlNode_ObjectProp => XmlNode_Object;

        public override void PasteStyle(FontDescr style)
        {
            // The label keeps the very descriptor passed in; FontDescr never changes, so sharing
            // it shares nothing that can be altered.
            Font = style;
            Invalidate();
        }

        public override FontDescr GetTextFormattingStyle()
        {
            return Font;
        }

        /// <summary>
        /// Reads the element Save writes: the label's values, and the base class data from the
        /// element of the base class nested in it.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            // Only the direct child elements are visited; attributes of the label element itself
            // are not read here.
            XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
            while (nodes.MoveNext())
            {
                string value = nodes.Current.GetAttribute(XmlAttr_Value, string.Empty);
                switch (nodes.Current.Name)
                {
                    case "text":
                        Text = value;
                        break;
                    case "font":
                        Font = ReadXmlFont(nodes.Current);
                        break;
                    case "horizontalJust":
                        // The stored number is cast straight back to the enum, so 1 becomes
                        // (HorizontalJust)1; text that is not an integer makes XmlConvert.ToInt32
                        // throw.
                        HorizontalJust = (HorizontalJust)XmlConvert.ToInt32(value);
                        break;
                    case "verticalJust":
                        VerticalJust = (VerticalJust)XmlConvert.ToInt32(value);
                        break;
                    case "horizontalAlignment":
                        HorizontalAlignment = (HorizontalAlign)XmlConvert.ToInt32(value);
                        break;
                    case "autoGrow":
                        AutoGrow = (AutogrowLabel)XmlConvert.ToInt32(value);
                        break;
                    default:
                        // Elements with other names are skipped. base here gives the base class's
                        // element name, not "label", so only the nested base element is loaded.
                        if (nodes.Current.Name == base.XmlNode_ObjectProp)
                            base.Load(nodes.Current, bDisplay);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the element Load reads back, with the base class data nested inside it.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString(XmlNode_Name, Name);
            WriteXmlValue(writer, "text", Text);
            WriteXmlFont(writer, "font", Font);
            WriteXmlValue(writer, "horizontalJust", XmlConvert.ToString((int)HorizontalJust));
            WriteXmlValue(writer, "verticalJust", XmlConvert.ToString((int)VerticalJust));
            WriteXmlValue(writer, "horizontalAlignment", XmlConvert.ToString((int)HorizontalAlignment));
            WriteXmlValue(writer, "autoGrow", XmlConvert.ToString((int)AutoGrow));
            base.Save(writer);
            writer.WriteEndElement();
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            // Of the label's own values only Font is taken, and only from a Label source; any
            // other source leaves Font as it was.
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            if (sourceAtom is Label source)
                Font = source.Font;
        }
    }
}
