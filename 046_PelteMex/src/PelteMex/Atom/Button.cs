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
