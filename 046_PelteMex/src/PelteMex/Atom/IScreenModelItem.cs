using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// One selectable area of the screen model the input methods step through or hit-test.
    /// </summary>
    public interface IScreenModelItem
    {
        /// <summary>
        /// In screen coordinates.
        /// </summary>
        Rectangle BoundingBox { get; }
        Atom TargetAtom { get; set; }

        /// <summary>
        /// Identifies the item to the renderers.
        /// </summary>
        string ExternalId { get; }

        /// <summary>
        /// Sent with the selection; two models built from the same atoms give equal identifiers.
        /// </summary>
        int Identifier { get; }

        ScreenModelItemFlags Flags { get; }

        bool Highlighted { get; set; }
        bool Zoomed { get; set; }
        HighlightStyle HighlightStyle { get; set; }
        Color HighlightColor { get; set; }

        /// <summary>
        /// How far a pending (dwell or hold) selection has got, 0 to 100.
        /// </summary>
        int PendingSelectionPercentage { get; set; }

        /// <summary>
        /// True for items the host injected; they run their own selection.
        /// </summary>
        bool IsInjected { get; }

        void DoExternalSelection();
    }
}
