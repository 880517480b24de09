using System;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// A screen model item the host injects: an area of its own, outside the atoms, that the input
    /// methods scan and select like any other. Selecting it raises Selected for the host.
    /// </summary>
    public class VirtualScreenModelItem : IScreenModelItem
    {
        /// <param name="bounds">In screen coordinates.</param>
        /// <param name="tickCount">When the item was made, as Environment.TickCount.</param>
        /// <param name="externalId">The host's id for the item.</param>
        /// <param name="audioCue">Wav or xml playlist of the audio cue, where there is one.</param>
        public VirtualScreenModelItem(Rectangle bounds, int tickCount, string externalId, string audioCue, ScreenModelItemFlags flags)
        {
            BoundingBox = bounds;
            TickCount = tickCount;
            ExternalId = externalId;
            AudioCue = audioCue;
            Flags = flags;
        }

        /// <summary>
        /// Raised when an input method selects the item.
        /// </summary>
        public event EventHandler Selected;

        public Rectangle BoundingBox { get; set; }
        public int TickCount { get; }
        public string ExternalId { get; }
        public string AudioCue { get; set; }
        public Atom.Atom TargetAtom { get; set; }

        /// <summary>
        /// Taken from the external id, so items with the same id give the same identifier.
        /// </summary>
        public int Identifier => ExternalId?.GetHashCode() ?? 0;

        public ScreenModelItemFlags Flags { get; }
        public bool Highlighted { get; set; }
        public bool Zoomed { get; set; }
        public HighlightStyle HighlightStyle { get; set; }
        public Color HighlightColor { get; set; }
        public int PendingSelectionPercentage { get; set; }
        public bool IsInjected => true;

        public void DoExternalSelection()
        {
            Selected?.Invoke(this, EventArgs.Empty);
        }
    }
}
