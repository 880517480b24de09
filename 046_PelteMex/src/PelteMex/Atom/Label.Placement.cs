using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// A label made with its text, font, justification and place, as placing a symbol on a button
    /// makes one for the button's text.
    /// </summary>
    public partial class Label
    {
        public Label(MainWindow mainWindow, string text, FontDescr style, HorizontalJust horizontalJust, VerticalJust verticalJust, Rectangle rect)
            : this(mainWindow)
        {
            Text = text;
            Font = style;
            HorizontalJust = horizontalJust;
            VerticalJust = verticalJust;
            BoundingBox = rect;
        }

        public string Text { get; set; }

        /// <summary>
        /// How the text is justified across the label.
        /// </summary>
        public HorizontalJust HorizontalJust { get; set; }

        /// <summary>
        /// How the text is justified down the label.
        /// </summary>
        public VerticalJust VerticalJust { get; set; }

        /// <summary>
        /// How the label is aligned in its parent.
        /// </summary>
        public HorizontalAlign HorizontalAlignment { get; set; }

        /// <summary>
        /// The direction the label grows in to fit its text.
        /// </summary>
        public AutogrowLabel AutoGrow { get; set; }
    }
}
