using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// An element of a main window's tree: windows, pages, buttons and the like. Every atom
    /// belongs to one main window and covers its bounding box.
    /// </summary>
    public abstract class Atom
    {
        private readonly MainWindow _mainWindow;

        protected Atom(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// A main window is its own main window.
        /// </summary>
        public MainWindow MainWindow => _mainWindow ?? this as MainWindow;

        public string Name { get; set; }

        /// <summary>
        /// Identifies the atom to the renderers and the script side.
        /// </summary>
        public string UniqueId { get; set; }

        public Rectangle BoundingBox { get; set; }

        public Size Size => BoundingBox.Size;
    }
}
