using System.Linq;

namespace PelteMex.Atom
{
    /// <summary>
    /// What placing a symbol on a button reads and changes: the border, the layout of symbol and
    /// label, the font and text, and the children.
    /// </summary>
    public partial class Button
    {
        /// <summary>
        /// The width of the button's border, inside the bounding box.
        /// </summary>
        public float BorderWidth { get; set; }

        /// <summary>
        /// How the button's symbol and label are laid out.
        /// </summary>
        public SmartSymLayout SymbolLayout { get; set; }

        /// <summary>
        /// The font set in the button's properties.
        /// </summary>
        public FontDescr PropertyFont => Font;

        public string GetText()
        {
            return Text;
        }

        /// <summary>
        /// Takes every child out of the button, disposing each when dispose is set.
        /// </summary>
        public void RemoveChildren(bool dispose)
        {
            foreach (var child in Children.ToList())
            {
                RemoveChild(child);
                if (dispose)
                    child.Dispose();
            }

            Invalidate();
        }
    }
}
