using System.Xml;
using System.Xml.XPath;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// A button: a label in a font, an optional symbol, and the SmartSym child that shows the
    /// symbol.
    /// </summary>
    public partial class Button : AtomOpen
    {
        public Button(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public string Text { get; set; }

        public FontDescr Font { get; set; }

        public SymbolReference SymbolRef { get; set; }

        public ButtonType ButtonType { get; set; }

        /// <summary>
        /// The first SmartSym child; null when the button has none.
        /// </summary>
        public SmartSym SmartSymbol => Children.Find(child => child is SmartSym) as SmartSym;

        public override string FriendlyObjectName => "Button";

        public static string XmlNode_Object = "button";

        public override string XmlNode_ObjectProp => XmlNode_Object;

        /// <summary>
        /// A Symbol button with text looks a symbol up for its text.
        /// </summary>
        public bool DoAutoSymbol()
        {
            return ButtonType == ButtonType.Symbol && !string.IsNullOrEmpty(Text);
        }

        public override bool IsBlankButton()
        {
            return string.IsNullOrEmpty(Text) && SymbolRef == null;
        }

        public override void PasteStyle(FontDescr style)
        {
            Font = style;
            Invalidate();
        }

        public override FontDescr GetTextFormattingStyle()
        {
            return Font;
        }

        /// <summary>
        /// Reads the element Save writes: the button's values, and the base class data from the
        /// element of the base class nested in it.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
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
                    case "symbolRef":
                        SymbolRef = new SymbolReference(value);
                        break;
                    case "buttonType":
                        ButtonType = (ButtonType)XmlConvert.ToInt32(value);
                        break;
                    case "borderWidth":
                        BorderWidth = XmlConvert.ToSingle(value);
                        break;
                    case "symbolLayout":
                        SymbolLayout = (SmartSymLayout)XmlConvert.ToInt32(value);
                        break;
                    default:
                        if (nodes.Current.Name == base.XmlNode_ObjectProp)
                            base.Load(nodes.Current, bDisplay);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the element Load reads back, with the base class data nested inside it; a symbol
        /// reference is kept by its identifier.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString(XmlNode_Name, Name);
            WriteXmlValue(writer, "text", Text);
            WriteXmlFont(writer, "font", Font);
            if (SymbolRef?.Identifier != null)
                WriteXmlValue(writer, "symbolRef", SymbolRef.Identifier);
            WriteXmlValue(writer, "buttonType", XmlConvert.ToString((int)ButtonType));
            WriteXmlValue(writer, "borderWidth", XmlConvert.ToString(BorderWidth));
            WriteXmlValue(writer, "symbolLayout", XmlConvert.ToString((int)SymbolLayout));
            base.Save(writer);
            writer.WriteEndElement();
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            if (sourceAtom is Button source)
            {
                Text = source.Text;
                Font = source.Font;
                SymbolRef = source.SymbolRef;
                ButtonType = source.ButtonType;
            }
        }
    }
}
