namespace PelteMex.Atom
{
    /// <summary>
    /// How a symbol shows its label and where it sits, as placing it on a button sets them.
    /// </summary>
    public partial class SmartSym
    {
        /// <summary>
        /// True while the label text is shown with the symbol.
        /// </summary>
        public bool IsLabelVisible { get; set; } = true;

        /// <summary>
        /// How the symbol and its label are laid out.
        /// </summary>
        public SmartSymLayout SymbolLayout { get; set; }
    }
}
