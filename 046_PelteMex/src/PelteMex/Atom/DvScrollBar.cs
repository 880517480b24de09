using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// A scroll bar; its style says whether it runs vertically.
    /// </summary>
    public class DvScrollBar : AtomClosed
    {
        [Flags]
        public enum ScrollStyle
        {
            None = 0,
            Vertical = 1
        }

        public DvScrollBar(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public ScrollStyle Style { get; set; }
    }
}
