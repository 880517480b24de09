using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Turns the input-method highlight of one atom or screen item on or off.
    /// </summary>
    public class HighlightCommand : IAtomRendererCommand
    {
        public HighlightCommand(string id, bool highlightOn, Color highlightColor, HighlightStyle highlightStyle, bool isZoomed)
        {
            Id = id;
            HighlightOn = highlightOn;
            HighlightColor = highlightColor;
            HighlightStyle = highlightStyle;
            IsZoomed = isZoomed;
        }

        public string Id { get; }
        public bool HighlightOn { get; }
        public Color HighlightColor { get; }
        public HighlightStyle HighlightStyle { get; }
        public bool IsZoomed { get; }
    }
}
