using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// One selectable area of the screen model the input methods step through or hit-test.
    /// </summary>
    public interface IScreenModelItem
    {
        Rectangle BoundingBox { get; }
        Atom TargetAtom { get; set; }

        /// <summary>
        /// Identifies the item to the renderers.
        /// </summary>
        string ExternalId { get; }
    }
}
