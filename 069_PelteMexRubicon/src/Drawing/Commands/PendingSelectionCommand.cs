using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Shows how far a dwell selection of one screen item has come, in percent.
    /// </summary>
    public class PendingSelectionCommand : IAtomRendererCommand
    {
        public PendingSelectionCommand(string id, ushort percentage, Color highlightColor)
        {
            Id = id;
            Percentage = percentage;
            HighlightColor = highlightColor;
        }

        public string Id { get; }
        public ushort Percentage { get; }
        public Color HighlightColor { get; }
    }
}
