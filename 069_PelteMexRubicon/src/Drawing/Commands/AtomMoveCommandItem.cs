using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// One dragged atom of an AtomMoveCommand: its UniqueId and the top left corner it is dragged
    /// to, in window coordinates; null while it has no place.
    /// </summary>
    public class AtomMoveCommandItem
    {
        public AtomMoveCommandItem(string id, Point? location)
        {
            Id = id;
            Location = location;
        }

        public string Id { get; }
        public Point? Location { get; }
    }
}
