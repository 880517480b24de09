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
            if (sourceAtom is Label source)
                Font = source.Font;
        }
    }
}
