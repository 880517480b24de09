namespace PelteMex.Atom
{
    /// <summary>
    /// One tab of a tab control: its SmartSym names it, its other children are its page.
    /// </summary>
    public class Tab : AtomOpen
    {
        public Tab(MainWindow mainWindow) : base(mainWindow)
        {
        }

        /// <summary>
        /// The first SmartSym child; null when the tab has none.
        /// </summary>
        public SmartSym SmartSymbol => Children.Find(child => child is SmartSym) as SmartSym;

        public override string FriendlyObjectName => "Tab";
    }
}
