namespace PelteMex.Atom
{
    /// <summary>
    /// The window the user's message is built in: its text, the font the text is shown in, and
    /// whether it takes typed text.
    /// </summary>
    public partial class MessageWindow : AtomClosed
    {
        public MessageWindow(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public MessageWindowEditMode EditMode { get; set; }

        public string Text { get; private set; } = string.Empty;

        public FontDescr Font { get; private set; }

        /// <summary>
        /// False while the window holds an edit that may not be ended yet.
        /// </summary>
        public bool CanEndEditInPlace { get; set; } = true;

        public override string FriendlyObjectName => "Message Window";

        /// <summary>
        /// Only a window on the page shown on top can take the keyboard.
        /// </summary>
        public bool AcceptsFocusNow()
        {
            return MainWindow != null && PageOf() == MainWindow.TopPage;
        }

        public void Clear()
        {
            Text = string.Empty;
            Invalidate();
        }

        /// <summary>
        /// Shows all of the text in the font.
        /// </summary>
        public void SetAllTextFormat(FontDescr font)
        {
            Font = font;
            Invalidate();
        }

        public override void PasteStyle(FontDescr style)
        {
            SetAllTextFormat(style);
        }

        public override FontDescr GetTextFormattingStyle()
        {
            return Font;
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            if (sourceAtom is MessageWindow source)
            {
                EditMode = source.EditMode;
                Text = source.Text;
                Font = source.Font;
                HorzJust = source.HorzJust;
                VertJust = source.VertJust;
            }
        }
    }
}
