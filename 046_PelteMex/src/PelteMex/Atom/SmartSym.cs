using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// A symbol with its label text, shown on its own, in a button or on a tab.
    /// </summary>
    public partial class SmartSym : AtomClosed
    {
        public SmartSym(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public string Text { get; set; }

        public SymbolReference SymbolRef { get; set; }

        /// <summary>
        /// The identifier of the symbol shown; null when there is none.
        /// </summary>
        public string SymbolId => SymbolRef?.Identifier;

        public override string FriendlyObjectName => "Symbol";

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            if (sourceAtom is SmartSym source)
            {
                Text = source.Text;
                SymbolRef = source.SymbolRef;
            }
        }
    }
}
