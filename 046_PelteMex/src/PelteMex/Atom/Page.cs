using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// One page of a project, shown in a main window.
    /// </summary>
    public class Page : AtomOpen
    {
        public Page(MainWindow mainWindow) : base(mainWindow)
        {
        }

        /// <summary>
        /// The ID of the page's record in the project.
        /// </summary>
        public int PageId { get; set; }

        /// <summary>
        /// Set when the page was edited since it was last saved.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// The horizontal and vertical scale the page is shown at; 1 is its own size.
        /// </summary>
        public PointF Scale { get; set; } = new PointF(1, 1);
    }
}
