/*
 * Pairs a clipboard atom with its source main window and a parent hit-test flag; the offset
 * multiplier starts at 1, and the containing page is read live from that window.
 */
namespace PelteMex.AppManager
{
    using PelteMex.Atom;

    public class ClipboardItem
    {
        public MainWindow MainWindow;

        public Atom Atom { get; }

        public bool HitTestForParent { get; }
       
        public int OffsetMultiplier { get; set; }

        public ClipboardItem(Atom atom, MainWindow mainWindow, bool hitForParent)
        {
            Atom = atom;
            MainWindow = mainWindow;
            HitTestForParent = hitForParent;
            OffsetMultiplier = 1;
        }

        public Page ContainingPage
        {
            get { return MainWindow.CurrentPage; }
        }
    }
}
